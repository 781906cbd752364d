/*
 * Fills one reward row with an icon, an amount and a translated name; EventOfferPopup creates one
 * for each reward after the featured one.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class EventOfferItem : MonoBehaviour
{
    [SerializeField]
    private SpriteResourceLoader m_icon;
    [SerializeField]
    private Text m_value;
    [SerializeField]
    private Text m_name;

    public void Populate(RewardsManifest.Reward reward)
    {
        // Artefacts take their icon from the artefact manifest by name and show no amount; other
        // currencies use the reward's own sprite and a thousands-separated value.
        if( reward.Currency == RewardsManifest.CurrencyType.Artefact )
        {
            SpriteResource artefactSprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier( reward.Name );
            m_icon.Resource = artefactSprite;
            m_value.text = string.Empty;
        }
        else
        {
            m_icon.Resource = reward.SpriteResource;
            m_value.text = LocalizationUtils.FormatThousandSeperator( reward.Value );
        }
        m_name.text = Singleton<Localization>.Instance.Translate(reward.Name);
    }
}
