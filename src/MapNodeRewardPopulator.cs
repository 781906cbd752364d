/*
 * Shows one star reward of a map node. Populate picks the claimed or unclaimed container from the
 * node's reward bitmask. PopulateRewards then looks up that star's reward definition, and
 * GetRewardIcon reduces it to a single icon and name, which are written into both containers.
 */
using UnityEngine;
using UnityEngine.UI;

using Definitions;

public class MapNodeRewardPopulator : MonoBehaviour
{
    /// <summary>
    /// Holds the one icon and translated name chosen to stand for a reward; a new value starts with
    /// no sprite.
    /// </summary>
    public struct RewardValues
    {
        public SpriteResource Sprite;
        public string Name;
    }

    [SerializeField]
    private GameObject m_unclaimedContainer;

    [SerializeField]
    private SpriteResourceLoader m_unclaimedRewardIcon;

    [SerializeField]
    private Text m_unclaimedText;

    [SerializeField]
    private GameObject m_claimedContainer;

    [SerializeField]
    private SpriteResourceLoader m_claimedRewardIcon;

    [SerializeField]
    private Text m_claimedText;

    public void Populate(MapNode node, int star)
    {
        // star is 1-based, and subtraction binds tighter than the shift, so star 2 tests bit 1
        // (value 2). A set bit selects the unclaimed container.
        bool showUnclaimed = (node.RewardsMask & (1 << star - 1)) > 0;

        m_unclaimedContainer.SetActive(showUnclaimed);
        m_claimedContainer.SetActive(!showUnclaimed);

        PopulateRewards(node, star);
    }

    private void PopulateRewards(MapNode node, int star)
    {
        var resources = new RewardValues();
        // The same 1-based star is turned into a 0-based index, so star 1 reads the first
        // identifier.
        var identifier = node.Definition.StarRewardIdentifiers[star - 1];
        RewardDefinition reward = Definitions.MonstersDatabase.Instance.GetReward(identifier);

        GetRewardIcon(reward, ref resources);

        // Stays empty when no amount is positive and no monster shards apply. In that case the
        // icons and texts keep whatever they showed before.
        if (resources.Sprite)
        {
            m_claimedRewardIcon.Resource = resources.Sprite;
            m_unclaimedRewardIcon.Resource = resources.Sprite;
            m_claimedText.SetText(resources.Name);
            m_unclaimedText.SetText(resources.Name);
        }
    }

    /// <summary>
    /// Each GetReward call overwrites rewardValues only when its amount is positive, so the last
    /// positive entry in this order wins. For example, positive soft currency and health potions
    /// give the health potion icon.
    /// </summary>
    private void GetRewardIcon(RewardDefinition reward, ref RewardValues rewardValues)
    {
        GetReward(RewardsManifest.CurrencyType.PremiumCurrency, reward.PremiumCurrency, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.SoftCurrency, reward.SoftCurrency, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.SocialCurrency, reward.SocialCurrency, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.AllianceMaterial, reward.AllianceMaterial, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.AllianceCurrency, reward.AllianceCurrency, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.FactionKeysRed, reward.FactionKeysRed, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.FactionKeysBlue, reward.FactionKeysBlue, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.FactionKeysGreen, reward.FactionKeysGreen, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.FactionKeysYellow, reward.FactionKeysLight, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.FactionKeysPurple, reward.FactionKeysDark, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.PotionsHealth, reward.PotionsHealth, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.PotionsBoost, reward.PotionsBoost, ref rewardValues);
        GetReward(RewardsManifest.CurrencyType.PotionsXP, reward.PotionsXP, ref rewardValues);

        // Checked last, so a named monster with shards overrides any currency chosen above.
        if (!string.IsNullOrEmpty(reward.MonsterIdentifier) && reward.MonsterShards > 0) 
        {
            var monsterManifest = GameManifest.Instance.Monsters.GetMonster(reward.MonsterIdentifier);
            rewardValues.Name = MelriLor.Core.Singleton<Localization>.Instance.Translate("MONSTERSHARD");
            rewardValues.Sprite = monsterManifest.ShardIcon;
        }
    }

    private void GetReward(RewardsManifest.CurrencyType type, int count, ref RewardValues resource)
    {
        // Zero or negative amounts leave resource untouched, which lets earlier choices survive.
        if (count > 0)
        {
            var manifest = GameManifest.Instance.Rewards;
            resource.Sprite = manifest.GetCurrencyByIdentifier(type, false);
            resource.Name = MelriLor.Core.Singleton<Localization>.Instance.Translate(manifest.GetCurrencyName(type));
        }
    }
}
