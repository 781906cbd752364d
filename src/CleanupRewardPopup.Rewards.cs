using System.Collections;
using Definitions;
using UnityEngine;

public partial class CleanupRewardPopup
{
	/// <summary>
	/// Shows the collected nodes one at a time, each until Next is clicked, then goes back.
	/// Rewards whose node or reward is unknown here are skipped.
	/// </summary>
	private IEnumerator PopulateRewards()
	{
		var rewards = m_response.NodeRewards;
		for (int i = 0; i < rewards.Count; ++i)
		{
			MapAreaDefinition area;
			MapNodeDefinition node;
			RewardDefinition reward = MonstersDatabase.Instance.GetReward(rewards[i].RewardId);
			if (reward == null || !MapDatabase.Instance.FindNodeByNumber(rewards[i].NodeId, out area, out node, rewards[i].MapDifficulty))
			{
				continue;
			}

			Populate(area, node, reward);
			m_nextText.SetText(i < rewards.Count - 1 ? "NEXT" : "CLOSE");

			m_nextClicked = false;
			yield return new WaitUntil(() => m_nextClicked);
		}

		Trigger("Back");
	}
}
