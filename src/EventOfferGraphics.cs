/*
 * Asset holding an event offer's background and character ids and its title and text keys.
 */
using UnityEngine;
[CreateAssetMenu(menuName = "Upsell/EventOfferGraphics")]
public class EventOfferGraphics : ScriptableObject
{
    public string BackgroundID;
    public string CharacterID;
    public string Title;
    public string Text;
}
