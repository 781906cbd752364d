/*
 * Popup that lists rewards merged by currency. Open stores the context and rebuilds the list: each
 * reward expands into sprite entries, entries with the same currency are summed, and one prefab
 * row is created per currency. Closing through UIOnClose marks every row claimed before the popup
 * closes.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class RewardPopup : Popup<RewardContext> {

    [SerializeField]
    private GameObject m_rewardsContainer;

    [SerializeField]
    private RewardPopulator m_rewardPrefab;

    private RewardContext m_context;

    List<RewardPopulator> m_rewardItems;

    public override bool Open(RewardContext context) {
        m_context = context;
        Populate();
        return true;
    }


    private void Populate() {
        // Old rows are destroyed before rebuilding, so reopening does not stack entries.
        m_rewardsContainer.DestroyChildren();
        if (m_rewardItems != null) {
            m_rewardItems.Clear();
        }

        // With no rewards the popup opens empty and m_rewardItems keeps its cleared list.
        if (m_context.Rewards == null) {
            return;
        }

        var rewards = m_context.Rewards;
        var finalRewards = new List<RewardsManifest.Reward>();

        for (int i = 0; i < rewards.Count; i++) {
            var rewardItem = rewards[i];

            if(rewardItem == null) {
                continue;
            }

            var sprites = new List<RewardsManifest.Reward>();
            // One reward can yield several sprite entries, and all of them are collected for
            // merging.
            GameManifest.Instance.Rewards.GetRewardSprites(rewardItem, ref sprites);

            finalRewards.AddRange(sprites);
        }


        // Sums values per currency in order of first appearance. Gold 100, gems 5 and gold 50 give
        // gold 150 and gems 5.
        var totals = new List<RewardTotal>();
        for (int i = 0; i < finalRewards.Count; i++) {
            var reward = finalRewards[i];
            var total = totals.Find(delegate(RewardTotal x) {
                return x.Type == reward.Currency;
            });
            if (total == null) {
                total = new RewardTotal(reward.Currency, reward.Value);
                totals.Add(total);
            } else {
                total.Amount += reward.Value;
            }
        }

        m_rewardItems = new List<RewardPopulator>(totals.Count);
        for (int i = 0; i < totals.Count; i++) {
            var total = totals[i];
            var populator = Instantiate(m_rewardPrefab);
            var sprite = GameManifest.Instance.Rewards.GetCurrencyByIdentifier(total.Type);
            // The row gets the summed amount with the currency's sprite and name, plus the context
            // source.
            populator.Populate(new RewardsManifest.Reward { Currency = total.Type, SpriteResource = sprite, Value = total.Amount, Name = GameManifest.Instance.Rewards.GetCurrencyName(total.Type) }, m_context.Source);
            populator.transform.SetParent(m_rewardsContainer.transform, false);
            m_rewardItems.Add(populator);
        }

    }

    public void UIOnClose() {
        if (m_rewardItems != null) {
            for (int i = 0; i < m_rewardItems.Count; i++) {
                var item = m_rewardItems[i];
                // Each row is flagged claimed before the popup closes.
                item.Claimed = true;
            }
        }
        Close();
    }


}
