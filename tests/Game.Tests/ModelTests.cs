/*
 * Checks the parsers that build reward, alliance lab, raid cost, alliance leveling, weekly payout
 * and timeline offer models from data trees made with TestGame.Tree. The tests cover what each
 * parser does with missing keys and with entries of the wrong shape. No server or engine is used,
 * so the class has no set-up or clean-up.
 */
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using Xunit;

namespace Game.Tests
{
	public class ModelTests
	{
		[Fact]
		public void RewardsParseFromAnIdentifierOrATree()
		{
			// A bare string is taken as the reward identifier, while a tree needs "rid". Without
			// "c" the count defaults to 1. A tree without "rid", or a value that is neither a
			// string nor a tree, parses to null.
			Assert.Equal("gold_100", ServerReward.CreateFromDataTree("gold_100").RewardIdentifier);

			ServerReward counted = ServerReward.CreateFromDataTree(TestGame.Tree("rid", "shard_pack", "c", 3L));
			Assert.Equal("shard_pack", counted.RewardIdentifier);
			Assert.Equal(3, counted.Count);

			Assert.Equal(1, ServerReward.CreateFromDataTree(TestGame.Tree("rid", "single")).Count);
			Assert.Null(ServerReward.CreateFromDataTree(TestGame.Tree("c", 2L)));
			Assert.Null(ServerReward.CreateFromDataTree(42L));
		}

		[Fact]
		public void AllianceLabAndRaidCostsParse()
		{
			// The lab's dark and light keys fill FactionKeysDark and FactionKeysLight. In the
			// attack costs the same server keys fill PrupleKeyCost and YellowKeyCost.
			AllianceLab lab = AllianceLab.CreateFromDataTree(TestGame.Tree("red", 4L, "green", 1L, "blue", 0L, "dark", 7L, "light", 2L));
			Assert.Equal(4, lab.FactionKeysRed);
			Assert.Equal(7, lab.FactionKeysDark);
			Assert.Equal(2, lab.FactionKeysLight);

			// A colour the server sends no cost for cannot be raided: its cost stays null.
			AllianceAttackCosts costs = AllianceAttackCosts.CreateFromDataTree(TestGame.Tree("red", 3L, "dark", 5L, "light", 1L));
			Assert.Equal(3, costs.RedKeyCost);
			Assert.Equal(5, costs.PrupleKeyCost);
			Assert.Equal(1, costs.YellowKeyCost);
			Assert.Null(costs.GreenKeyCost);
			Assert.Null(costs.BlueKeyCost);
		}

		[Fact]
		public void AllianceLevelingParsesCostsAndRates()
		{
			AllianceLevelingState state = AllianceLevelingState.CreateFromDataTree(TestGame.Tree(
				"costs", TestGame.Tree("reset", 86400L, "soft_cost", 1000L, "premium_cost", 50L, "soft_value", 2000L),
				"rewards", TestGame.Tree("soft_rate", 0.5, "premium_rate", 2L)));

			// reset 86400 is read as seconds since the Unix epoch, one day after it. The costs
			// tree has no alliance cost, so AllianceCurrencyCost is null, and with no alliance
			// rate AllianceXPRate stays 0.
			Assert.Equal(new System.DateTime(1970, 1, 2, 0, 0, 0, System.DateTimeKind.Utc), state.Costs.ResetDateTime.Value.ToUniversalTime());
			Assert.Equal(1000, state.Costs.SoftCurrencyCost);
			Assert.Equal(50, state.Costs.PremiumCurrencyCost);
			Assert.Null(state.Costs.AllianceCurrencyCost);
			Assert.Equal(2000, state.Costs.SoftCurrencyValue);
			Assert.Equal(0.5f, state.Rewards.SoftXPRate);
			Assert.Equal(2f, state.Rewards.PremiumXPRate);
			Assert.Equal(0f, state.Rewards.AllianceXPRate);

			// An empty tree still yields a non-null Rewards, and no reset time.
			AllianceLevelingState empty = AllianceLevelingState.CreateFromDataTree(TestGame.Tree());
			Assert.False(empty.Costs.ResetDateTime.HasValue);
			Assert.NotNull(empty.Rewards);
		}

		[Fact]
		public void WeeklyPayoutKeepsOnlyContributionsWithAnId()
		{
			// Of the four contributions, the tree without "id" and the plain string are dropped.
			// The last keeps id 12, with Material 0 for its missing material.
			AllianceLabWeeklyPayout payout = AllianceLabWeeklyPayout.CreateFromDataTree(TestGame.Tree(
				"user_cut", 120L, "rate", 0.25, "stash", 4000L, "payout", 1000L,
				"contributions", new List<object>
				{
					TestGame.Tree("id", 11L, "alias", "Ann", "material", 300L, "rank", 1L),
					TestGame.Tree("alias", "nobody"),
					"not a tree",
					TestGame.Tree("id", 12L, "rank", 2L)
				}));

			Assert.Equal(120, payout.UserCut);
			Assert.Equal(0.25, payout.ConversionRate);
			Assert.Equal(4000, payout.RawStashTotal);
			Assert.Equal(1000, payout.TotalPayout);
			Assert.Equal(2, payout.Contributions.Count);
			Assert.Equal("Ann", payout.Contributions[0].Alias);
			Assert.Equal(300, payout.Contributions[0].Material);
			Assert.Equal(12, payout.Contributions[1].FenbelioID);
			Assert.Equal(0, payout.Contributions[1].Material);
		}

		[Fact]
		public void TimelineOfferCountersKeepValuesTheMessageLeavesOut()
		{
			var offers = new TimelineOffers();
			// The second update carries only actions. It replaces CurrentActions with 6 and leaves
			// the other counters as the first update set them.
			offers.Update(TestGame.Tree("actions", 3L, "required_actions", 5L, "shows", 0L, "max_daily_shows", 2L));
			offers.Update(TestGame.Tree("actions", 6L));

			Assert.Equal(6, offers.CurrentActions);
			Assert.Equal(5, offers.RequiredActions);
			Assert.Equal(0, offers.CurrentShowCount);
			Assert.Equal(2, offers.MaxDailyShowCount);
		}
	}
}
