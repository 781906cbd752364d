/*
 * Fills one weekly reward row: a title with the battle count, a name wrapped in a shared reward
 * format, an icon, and a tick for qualified rewards. Artefacts use a loaded object icon and their
 * passive skill description, while other currencies use a sprite and a quantity prefix.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Text;
using MelriLor.Core;
using Definitions;

public class UIWeeklyRewardItem : MonoBehaviour
{
	#region Public Fields
	[SerializeField]
	public SpriteResourceLoader m_icon = null;

	[SerializeField]
	public GameObjectResourceLoader m_artefactIcon = null;

	[SerializeField]
	public Text m_rewardTitle = null;

	[SerializeField]
	public Text m_rewardName = null;

	[SerializeField]
	public Text m_rewardDescription = null;
	#endregion
	#region Public Fields
	[SerializeField]
	public GameObject m_rewardTick;
	#endregion

	#region Public Methods
	public void Populate(RewardsManifest.Reward reward, int battleCount, bool qualified)
    {
		m_rewardTitle.text = Localization.Instance.TranslateWithParameter("WEEKLY_FINISH_BATTLES", battleCount);
		string rewardName = Localization.Instance.Translate(reward.Name);

		if (reward.Currency == RewardsManifest.CurrencyType.Artefact)
		{
			// Only one of the two icon loaders holds a resource at a time.
			m_icon.Resource = null;
			m_artefactIcon.Resource = GameManifest.Instance.Artefacts.GetResourceByIdentifier(reward.Name);
			rewardName = Localization.Instance.TranslateWithParameter("WEEKLY_FINISH_REWARD", rewardName);

			var artefact = MonstersDatabase.Instance.GetArtefact(reward.Name);
			
			m_rewardDescription.text = SkillDescriptionPopulator.GetPassiveDescription(
				artefact.PassiveSkillDefinition,
                null);
		}
		else
		{
			m_icon.Resource = reward.SpriteResource;
			m_artefactIcon.Resource = null;
			StringBuilder sb = LocalizationUtils.SharedStringBuilder;
			// For example, a Value of 50 and the name Gold give "50 x Gold" before wrapping.
			sb.AppendFormat("{0} x {1}", reward.Value, rewardName);
			rewardName = Localization.Instance.TranslateWithParameter("WEEKLY_FINISH_REWARD", sb.ToString());
		}

		m_rewardName.text = rewardName;

		m_rewardTick.SetActive(qualified);
    }
	#endregion
}
