using System;
using System.Collections.Generic;
using System.Linq;
using Definitions;
using MelriLor.Core;
using MM.Online;
using MM.Online.Requests;
using StandIn.Server;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The monster jobs through the game's own requests and state, logged in against the stand-in server.
	/// </summary>
	[Collection("Engine")]
	public class MonsterTests : IDisposable
	{
		private const string Djinn = "DJINN_DAMAGE_FIRE_WARRIOR";
		private const string Imp = "IMP_DAMAGE_DARK_GRUNT";

		private StandInServer m_server;

		public void Dispose()
		{
			m_server?.Stop();
		}

		private static long Id(Dictionary<string, object> serverMonster)
		{
			return Convert.ToInt64(serverMonster["id"]);
		}

		private static MonsterDefinition Mine(long id)
		{
			return TestGame.Player.Monsters.Find(m => m.Identifier == id);
		}

		private static Dictionary<string, object> OnServer(StandInServer.User user, long id)
		{
			return user.Monsters.Find(m => Convert.ToInt64(m["id"]) == id);
		}

		[Fact]
		public void TheCollectionSortsByTierAndKeepsTheChosenSort()
		{
			long low = 0, high = 0;
			m_server = TestGame.Start((server, user) =>
			{
				low = Id(server.AddMonster(user.Id, Imp, 1, 0, 100));
				high = Id(server.AddMonster(user.Id, Djinn, 3, 0, 100));
			});

			MonsterCollectionPopulator collection = TestGame.Make<MonsterCollectionPopulator>();
			collection.gameObject.SetActive(true);
			collection.Init(new MonsterFilterData() { SortBy = MonsterFilterData.SortingOptions.Power, Ascending = false }, false);
			List<MonsterDefinition> shown = TestGame.GetField<List<MonsterDefinition>>(collection, "m_allMonsters");
			Assert.Equal(TestGame.Player.Monsters.Count, shown.Count);
			Assert.True(shown.IndexOf(Mine(low)) < shown.IndexOf(Mine(high)));

			MonsterFilterSorter sorter = Singleton<MonsterFilterSorter>.Instance;
			sorter.StoredData = new MonsterFilterData() { SortBy = MonsterFilterData.SortingOptions.Element, Ascending = true };
			TestGame.SetField(sorter, "m_savedData", null);
			Assert.Equal(MonsterFilterData.SortingOptions.Element, sorter.StoredData.SortBy);
			Assert.True(sorter.StoredData.Ascending);
		}

		[Fact]
		public void ChoosingASkillIsKeptOnTheServerAndTheMonster()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) => id = Id(server.AddMonster(user.Id, Djinn, 2, 0, 100)));

			MonsterDefinition djinn = Mine(id);
			SetMonsterSkill request = MonsterSkill.ApplySkillPreference(djinn, 2);
			TestGame.Run(request);

			Assert.True(request.IsSuccessful);
			Assert.Equal(2L, OnServer(TestGame.ServerUser(m_server), id)["sl"]);
			Assert.Equal(2, Mine(id).SkillPreference);
		}

		[Fact]
		public void AHealthPotionHealsToFullAndIsSpent()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) =>
			{
				var monster = server.AddMonster(user.Id, Djinn, 1, 0, 100);
				monster["h"] = 10L;
				id = Id(monster);
				server.ArmouryOf(user.Id).Potions["h"] = 1;
			});
			MonsterDefinition djinn = Mine(id);
			Assert.Equal(1, TestGame.Player.Inventory.HealthPotions);
			Assert.Equal(MonsterBoost.State.BoostAvailable, MonsterBoost.GetHealthState(djinn));

			TestGame.Run(Potion.HealMonster(djinn));

			Assert.Equal(0, TestGame.Player.Inventory.HealthPotions);
			Assert.Equal(MonsterBoost.State.Max, MonsterBoost.GetHealthState(Mine(id)));
			Assert.Equal(100L, OnServer(TestGame.ServerUser(m_server), id)["h"]);
		}

		[Fact]
		public void TrainingThenSkippingEvolvesToTheNextTier()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) => id = Id(server.AddMonster(user.Id, Djinn, 1, 12, 100)));
			StandInServer.User user = TestGame.ServerUser(m_server);
			long premium = user.Wallet["premium"];
			MonsterDefinition djinn = Mine(id);
			Assert.Equal(MonsterEvolution.State.None, MonsterEvolution.GetEvolutionState(djinn));
			Assert.True(MonsterEvolution.ReadyToEvolve(djinn));

			TrainMonsterRequest train = Training.TrainMonster(djinn);
			TestGame.Run(train);
			Assert.True(train.IsSuccessful);
			Assert.Equal(MonsterEvolution.State.Training, MonsterEvolution.GetEvolutionState(train.TrainingMonster));

			PurchaseTrainingMonster skip = Training.PurchaseTrainingMonster(train.TrainingMonster);
			TestGame.Run(skip);
			Assert.True(skip.IsSuccessful);
			Assert.Equal(2, skip.TrainedMonster.Type.Tier);
			Assert.Equal(MonsterEvolution.State.None, MonsterEvolution.GetEvolutionState(skip.TrainedMonster));
			Assert.Equal(premium - djinn.Evo.CalculateSkipCost(60), user.Wallet["premium"]);
		}

		[Fact]
		public void EquippingSwapsTheArtefactAndAFreeOneSells()
		{
			long id = 0, first = 0, second = 0;
			m_server = TestGame.Start((server, user) =>
			{
				// MonstersDatabase.json holds no artefact definitions yet; these two stand in for the editor's.
				MonstersDatabase.Instance.ArtefactDefinitions.Add(new ArtefactDefinition() { Identifier = "artefact_01" });
				MonstersDatabase.Instance.ArtefactDefinitions.Add(new ArtefactDefinition() { Identifier = "artefact_02" });
				id = Id(server.AddMonster(user.Id, Djinn, 1, 0, 100));
				first = Convert.ToInt64(server.AddArtefact(user.Id, "artefact_01")["id"]);
				second = Convert.ToInt64(server.AddArtefact(user.Id, "artefact_02")["id"]);
			});
			PlayerStateArtefacts owned = TestGame.Player.Artefacts;
			Assert.Equal(2, owned.Count);
			StandInServer.User user = TestGame.ServerUser(m_server);
			long soft = user.Wallet["soft"];
			MonsterDefinition djinn = Mine(id);
			ArtefactsInventory inventory = Singleton<ArtefactsInventory>.Instance;

			inventory.Equip(owned.Find(a => a.Identifier == first), djinn);
			TestGame.RunUntil(() => !inventory.ActiveRequest && owned.Find(a => a.Identifier == first).MonsterDefinition != null);
			inventory.Equip(owned.Find(a => a.Identifier == second), djinn);
			TestGame.RunUntil(() => Convert.ToInt64(OnServer(user, id)["a"]) == second && owned.Find(a => a.Identifier == first).MonsterDefinition == null);
			Assert.Equal("artefact_02", Mine(id).Artefact.Identifier);

			inventory.Sell(owned.Find(a => a.Identifier == first));
			TestGame.RunUntil(() => owned.Count == 1);
			Assert.Equal(soft + StandInServer.ArtefactSellPrice, user.Wallet["soft"]);
			Assert.Equal(second, Assert.Single(m_server.ArmouryOf(user.Id).Artefacts)["id"]);
		}

		[Fact]
		public void SkipCostIsTheTimeLeftAtLeastOneTimesTheRateRoundedUp()
		{
			MonsterEvoDefinition evo = new MonsterEvoDefinition() { Skip = 0.5f };

			Assert.Equal(1, evo.CalculateSkipCost(0));
			Assert.Equal(1, evo.CalculateSkipCost(1.5));
			Assert.Equal(30, evo.CalculateSkipCost(60));
		}
	}
}
