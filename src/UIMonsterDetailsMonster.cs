/*
 * Fills a monster details header. Init takes the graphics set from the monster's payload for the
 * portrait and the optional logo loaders, then colours the two ring images from the monster's
 * element.
 */
using MM.Online;
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterDetailsMonster : MonoBehaviour
{
    public Image BackgroundRing;
    public Image Ring;

    public GameObjectResourceLoader Portrait;
    public GameObjectResourceLoader MonsterLogo;
    
    public void Init(UIMonsterDetailsData data)
    {        
        MonsterManifest.MonsterGraphics graphics = data.Monster.Payload.GetGraphics(data.Monster);

        Portrait.Resource = graphics.DetailsPortrait;

        // The logo loader may be unassigned; Unity's object truth test skips it when it is missing
        // or destroyed.
        if (MonsterLogo)
        {
            MonsterLogo.Resource = graphics.MonsterLogo;
        }

        BackgroundRing.color = data.Monster.Element.TertiaryColour;
        Ring.color = data.Monster.Element.GlowColour;
    }
}
