/*
 * Shows cleanup rewards. Show stores the response and starts the PopulateRewards coroutine.
 * Populate writes the city, node, difficulty and a random story line, then rebuilds one reward
 * entry per reward sprite. Closing only sets a flag.
 */
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using UnityEngine;
using UnityEngine.UI;

public partial class CleanupRewardPopup : Window, IShowable<MapService.CleanupRewardResponse>
{
	[SerializeField] private Text m_cityName;
	[SerializeField] private Text m_nodeName;
	[SerializeField] private Text m_nextText;
	[SerializeField] private Text m_storyText;
	[SerializeField] private GameObject m_rewardsContainer;
	[SerializeField] private Text m_difficultyText;
	[SerializeField] private RewardPopulator m_rewardPrefab;

	private bool m_nextClicked;

	private List<RewardPopulator> m_rewardPopulators = new List<RewardPopulator>();
	private MapService.CleanupRewardResponse m_response;

	public void Show(MapService.CleanupRewardResponse response)
	{
		m_response = response;
		StartCoroutine(PopulateRewards());
	}

	private void Populate(Definitions.MapAreaDefinition area, Definitions.MapNodeDefinition node,
		Definitions.RewardDefinition cleanupReward)
	{
		m_cityName.SetText(area.LocalizedName);
		m_nodeName.SetText(node.LocalizedName);
		m_difficultyText.text = area.LocalizedDifficultyType;

		// Random.Range on ints excludes the upper bound, so the key ends in 01 to 07.
		m_storyText.SetText(string.Format("CLEANER_TEXT_0{0}", Random.Range(1, 8)));

		var rewardSprites = new List<RewardsManifest.Reward>();
		GameManifest.Instance.Rewards.GetRewardSprites(cleanupReward, ref rewardSprites);

		// Container children and the populator list are cleared together so the list matches what
		// is shown.
		m_rewardsContainer.DestroyChildren();
		m_rewardPopulators.Clear();

		for (var i = 0; i < rewardSprites.Count; i++)
		{
			var x = rewardSprites[i];
			var populator = Instantiate(m_rewardPrefab);
			// Passing a non-None source with the default unclaimed state makes each entry report
			// its reward to tracking.
			populator.Populate(x, TrackingCurrencyGainedSource.CleanupReward);
			populator.transform.SetParent(m_rewardsContainer.transform, false);
			m_rewardPopulators.Add(populator);
		}
	}

	public void OnCloseClicked()
	{
		m_nextClicked = true;
	}
}
