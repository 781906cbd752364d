/*
 * Fills one post-game reward tile from a reward with its icon, amount text and localized name, and
 * records the reward as earned from a finished node each time it is populated.
 */
using UnityEngine;

/// <summary>
/// Various utilities for sending data to Reward Data Presenter select scene
/// </summary>
public class PostGameReward : MonoBehaviour
{
    /// <summary>
    /// Shows the value with a leading plus and group separators, for example 1500 as + 1,500 in
    /// cultures that use commas.
    /// </summary>
    const string ValueFormat = "+ {0:#,0}";

    #region Top Banner UI Fields

    [Header("UI")]
    [SerializeField] 
    private SpriteResourceLoader m_rewardIcon = null;

    [SerializeField] 
    private UnityEngine.UI.Text m_amountText = null;

    [SerializeField]
    private LocalizeText m_currencyNameText = null;

    #endregion

    #region Properties

    public RewardsManifest.CurrencyType Type { get; private set; }

    public int Amount { get; private set; }

    #endregion

    public void Populate(RewardsManifest.Reward reward)
    {
        Type = reward.Currency;

        Amount = reward.Value;

        // Artefacts take their icon from the artefact manifest by name and show no amount.
        if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
        {
			
            SpriteResource artefactSprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(reward.Name);

            m_rewardIcon.Resource = artefactSprite;
            m_amountText.text = string.Empty;
        }
        else
        {
            m_rewardIcon.Resource = reward.SpriteResource;
            m_amountText.text = string.Format(ValueFormat, reward.Value);
        }

        m_currencyNameText.SetKey(reward.Name);
		
	    Tracking.Earned(Type, Amount, TrackingCurrencyGainedSource.FinishedNode, null);  
    }

}
