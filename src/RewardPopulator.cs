/*
 * Fills one reward entry with its icon or artefact model, amount, translated name and claimed
 * marker. It reports the reward to tracking when it is newly given from a real source.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardPopulator : MonoBehaviour
{
    [SerializeField] private SpriteResourceLoader m_icon;
    [SerializeField] private Text m_value;
    [SerializeField] private Text m_name;

    [SerializeField] private GameObjectResourceLoader m_artefactHolder;
    [SerializeField] private GameObject m_frame;
    [SerializeField] private GameObject m_claimedUI;

    private bool m_claimed;

    /// <summary>
    /// The setter also toggles the claimed marker when one is assigned.
    /// </summary>
    public bool Claimed
    {
        get { return m_claimed; }
        set
        {
            m_claimed = value;
            if (m_claimedUI != null)
            {
                m_claimedUI.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Write-only; it does nothing when no frame object is assigned.
    /// </summary>
    public bool Frame
    {
        set
        {
            if (m_frame != null)
            {
                m_frame.SetActive(value);
            }
        }
    }

    public void Populate(RewardsManifest.Reward reward, TrackingCurrencyGainedSource source = TrackingCurrencyGainedSource.None, bool alreadyClaimed = false)
    {
        Claimed = alreadyClaimed;

        // An artefact goes into the icon as a sprite when there is no holder, or into the holder
        // as a resource otherwise; its value text is blanked instead of showing a count.
        if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
        {
            if (m_artefactHolder == null)
            {
                var sprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(reward.Name);
                m_icon.Resource = sprite;
            }
            else
            {
                var sprite = GameManifest.Instance.Artefacts.GetResourceByIdentifier(reward.Name);
                m_artefactHolder.Resource = sprite;
            }
            
            if (m_value)
            {
                m_value.text = string.Empty;
            }
        }
        else
        {
            m_icon.Resource = reward.SpriteResource;
            if (m_value)
            {
                
                // The value is written with thousand separators.
                m_value.text = LocalizationUtils.FormatThousandSeperator(reward.Value);
            }
        }

        m_name.text = MelriLor.Core.Singleton<Localization>.Instance.Translate(reward.Name);

        // Tracking is skipped for already-claimed rewards and for the default None source.
        if (!alreadyClaimed && source != TrackingCurrencyGainedSource.None)
        {
            Tracking.Earned(reward.Currency, reward.Value, source);
        }
    }
}
