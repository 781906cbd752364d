using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class RewardCarouselPopup
{
	/// <summary>
	/// Spins the carousel once for each reward of the context, showing its amount where it lands, then waits
	/// for Done before closing.
	/// </summary>
	private IEnumerator CollectRewards(RewardContext context)
	{
		List<RewardItem> items = new List<RewardItem>();
		foreach (Definitions.RewardDefinition definition in context.Rewards)
		{
			if (definition == null)
			{
				continue;
			}

			List<RewardsManifest.Reward> rewards = new List<RewardsManifest.Reward>();
			GameManifest.Instance.Rewards.GetRewardSprites(definition, ref rewards, true);
			rewards.ForEach(r => items.Add(new RewardItem { Reward = r, MonsterID = definition.MonsterIdentifier, ArtefactID = definition.ArtefactIdentifier }));
		}

		m_doneClicked = false;
		foreach (RewardItem item in items)
		{
			m_itemValue.gameObject.SetActive(false);
			m_carousel.Initialize(item.Reward);
			yield return m_carousel.DoCarousel();

			m_itemValue.text = string.Format("x{0}", item.Reward.Value);
			m_itemValue.gameObject.SetActive(true);
			yield return new WaitForSeconds(m_delay);
		}

		m_button.ButtonState = ButtonType.Normal;
		yield return new WaitUntil(() => m_doneClicked);
		Close();
	}
}
