/*
 * Runs the monster screens and requests against a logged-in server. Each test adds monsters,
 * artefacts or potions to the server user in TestGame.Start's set-up, builds a screen with
 * TestGame.Screen, drives it through its own click handlers, and waits until the client's monster
 * list and the server's records agree. Mine reads a monster from the client player by id, and
 * OnServer reads the same monster's dictionary from the server user, so most tests check both
 * sides. ArtefactPanel wires the artefact change list that the skills and artefact tests use, and
 * Details wraps a monster for the details screens.
 */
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
		/// <summary>
		/// Monster type identifiers passed to AddMonster.
		/// </summary>
		private const string Djinn = "DJINN_DAMAGE_FIRE_WARRIOR";
		private const string Imp = "IMP_DAMAGE_DARK_GRUNT";

		private StandInServer m_server;

		public void Dispose()
		{
			m_server?.Stop();
		}

		private static long Id(Dictionary<string, object> serverMonster)
		{
			// Server monsters are dictionaries, and their "id" is converted with Convert.ToInt64
			// whatever numeric type it holds.
			return Convert.ToInt64(serverMonster["id"]);
		}

		private static MonsterDefinition Mine(long id)
		{
			// Returns the client's monster whose Identifier is id, or null if the client has none.
			return TestGame.Player.Monsters.Find(m => m.Identifier == id);
		}

		private static Dictionary<string, object> OnServer(StandInServer.User user, long id)
		{
			return user.Monsters.Find(m => Convert.ToInt64(m["id"]) == id);
		}

		[Fact]
		public void TheCollectionSortsByTierAndKeepsTheChosenSort()
		{
			// low and high are set inside the set-up callback, which runs within TestGame.Start,
			// so they hold the ids by the time the collection is built.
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
			// Sorted by Power in descending order, the Djinn added with 3 as its third argument
			// comes before the Imp added with 1.
			Assert.True(shown.IndexOf(Mine(high)) < shown.IndexOf(Mine(low)));
			Assert.Equal("GRUNT", Mine(low).Type.Type);

			MonsterFilterSorter sorter = Singleton<MonsterFilterSorter>.Instance;
			sorter.StoredData = new MonsterFilterData() { SortBy = MonsterFilterData.SortingOptions.Element, Ascending = true };
			// m_savedData is cleared before the reads, and StoredData must still give back the
			// Element, ascending sort that was assigned.
			TestGame.SetField(sorter, "m_savedData", null);
			Assert.Equal(MonsterFilterData.SortingOptions.Element, sorter.StoredData.SortBy);
			Assert.True(sorter.StoredData.Ascending);
		}

		/// <summary>
		/// The artefact panel as the details prefab holds it: its change button, and the hidden change list with a tab per
		/// rarity and one artefact a page.
		/// </summary>
		internal static void ArtefactPanel(UIMonsterArtefact panel)
		{
			// The change button gets an Animator and an UberButton, and the change list and both
			// confirm dialogs start hidden.
			panel.ChangeButton.AddComponent<Animator>();
			panel.ChangeButton.AddComponent<UberButton>();
			UIArtefactChange change = panel.ArtefactChange;
			change.gameObject.SetActive(false);
			change.ConfirmSelling.gameObject.SetActive(false);
			change.ConfirmChange.gameObject.SetActive(false);
			// With one artefact a page, ArtefactsList[0] is the single entry the artefact test
			// reads as the shown artefact.
			change.ItemsPerPage = 1;
			change.ArtefactsList.Add(TestGame.Screen<UIArtefact>());
			// One tab is made per rarity, in enum order, so Tabs[i] serves the i-th rarity. Each
			// new tab's own change list is destroyed and the tab is pointed at the panel's shared
			// one instead.
			foreach (ArtefactDefinition.ArtefactRarity rarity in Enum.GetValues(typeof(ArtefactDefinition.ArtefactRarity)))
			{
				UIArtefactTab tab = TestGame.Make<UIArtefactTab>();
				UnityEngine.Object.DestroyImmediate(tab.m_artefactChange.gameObject);
				tab.Rarity = rarity;
				tab.m_artefactChange = change;
				tab.transform.SetParent(change.transform, false);
				change.Tabs.Add(tab);
			}
			// The tabs turn active only after all of them are added and wired to the change list.
			change.Tabs.ForEach(tab => tab.gameObject.SetActive(true));
		}

		internal static UIMonsterDetailsData Details(MonsterDefinition monster)
		{
			return new UIMonsterDetailsData(monster, true, false, true, true);
		}

		[Fact]
		public void ChoosingTheSecondSkillIsKeptOnTheServerAndTheMonster()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) => id = Id(server.AddMonster(user.Id, Djinn, 2, 0, 100)));
			UIMonsterDetailsSkills skills = TestGame.Screen<UIMonsterDetailsSkills>(prefab => ArtefactPanel(prefab.Artefact));
			skills.ActiveSkills.AddRange(new[] { TestGame.Screen<UIMonsterSkill>(), TestGame.Screen<UIMonsterSkill>() });

			skills.Init(Details(Mine(id)));
			// Index 1 is the second active skill. Selecting it sets the server's "sl" to 1 and
			// moves the check from the first skill to the second.
			Assert.Equal("Blast", skills.ActiveSkills[1].SkillName.text);
			Assert.True(skills.ActiveSkills[1].SelectSkillButton.gameObject.activeSelf);
			skills.ActiveSkills[1].UISelectSkillButtonClick();

			TestGame.RunUntil(() => Mine(id).SkillPreference == 1);
			Assert.Equal(1L, OnServer(TestGame.ServerUser(m_server), id)["sl"]);
			Assert.True(skills.ActiveSkills[1].Check.gameObject.activeSelf);
			Assert.False(skills.ActiveSkills[0].Check.gameObject.activeSelf);
		}

		[Fact]
		public void PotionsHealAndLevelTheMonsterFromItsDetails()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) =>
			{
				var monster = server.AddMonster(user.Id, Djinn, 1, 0, 100);
				// The server monster's "h" is set to 10, and the details then show the heal boost
				// as available.
				monster["h"] = 10L;
				id = Id(monster);
				server.ArmouryOf(user.Id).Potions["h"] = 1;
				server.ArmouryOf(user.Id).Potions["xp"] = 1;
				user.Level = 2;
			});
			UIMonsterDetailsInfo info = TestGame.Screen<UIMonsterDetailsInfo>();
			info.Init(Details(Mine(id)));
			Assert.Equal(MonsterBoost.State.BoostAvailable, MonsterBoost.GetHealthState(Mine(id)));

			StandInServer.Armoury armoury = m_server.ArmouryOf(TestGame.ServerUser(m_server).Id);
			// With no health potions on the server, a direct HealMonster request fails. The count
			// is put back to 1 before the heal button is used.
			armoury.Potions["h"] = 0;
			SpendMonsterHealthPotion refused = Potion.HealMonster(Mine(id));
			TestGame.Run(refused);
			Assert.False(refused.IsSuccessful);
			armoury.Potions["h"] = 1;

			info.HealClicked();
			// Healing spends the one health potion, after which the server's "h" reads 100 and the
			// health state is Max.
			TestGame.RunUntil(() => TestGame.Player.Inventory.HealthPotions == 0);
			Assert.Equal(MonsterBoost.State.Max, MonsterBoost.GetHealthState(Mine(id)));
			Assert.Equal(100L, OnServer(TestGame.ServerUser(m_server), id)["h"]);

			// Levelling up spends the one XP potion and raises the monster to level 2.
			info.LevelUpClicked();
			TestGame.RunUntil(() => Mine(id).Subtype.Level == 2);
			Assert.Equal(0, TestGame.Player.Inventory.MonsterXpPotions);
		}

		[Fact]
		public void TrainingThenAPaidSkipEvolvesToTheNextTier()
		{
			long id = 0;
			m_server = TestGame.Start((server, user) => id = Id(server.AddMonster(user.Id, Djinn, 1, 12, 100)));
			StandInServer.User user = TestGame.ServerUser(m_server);
			// The premium balance before evolving; the skip cost is checked against it on both the
			// server and the client.
			long premium = user.Wallet["premium"];
			TriggerType<MonsterEvolutionContext> popup = TestGame.Asset<TriggerType<MonsterEvolutionContext>>("MonsterEvolutionPopup");
			// The flow is made with the evolution popup trigger, so the test can wait for the
			// "MonsterEvolutionPopup" state.
			WindowFlow flow = TestGame.MapFlow(popup);
			UIMonsterDetailsInfo info = TestGame.Screen<UIMonsterDetailsInfo>();
			info.Init(Details(Mine(id)));
			Assert.Equal("init_evo", info.m_evolvePricing.PriceType);

			// The first click starts training and switches the price from init_evo to skip_evo.
			// The second click pays that skip price in premium, evolves the monster to tier 2 and
			// opens the popup.
			info.EvolveClicked();
			TestGame.RunUntil(() => MonsterEvolution.GetEvolutionState(Mine(id)) == MonsterEvolution.State.Training);
			Assert.Equal("skip_evo", info.m_evolvePricing.PriceType);
			int skipCost = info.m_evolvePricing.PriceQuantity;

			info.EvolveClicked();
			TestGame.RunUntil(() => flow.ActiveState.Name == "MonsterEvolutionPopup");
			Assert.Equal(2, Mine(id).Type.Tier);
			Assert.Equal(premium - skipCost, user.Wallet["premium"]);
			Assert.Equal(premium - skipCost, TestGame.Player.Wallet.PremiumCurrency);
			// Back on "Map", the price returns to init_evo for the evolved monster.
			flow.Trigger("Map");
			TestGame.RunUntil(() => info.m_evolvePricing.PriceType == "init_evo");
		}

		[Fact]
		public void AnArtefactIsEquippedSwappedAndTheFreeOneSoldFromTheDetails()
		{
			long id = 0, common = 0, rare = 0;
			m_server = TestGame.Start((server, user) =>
			{
				id = Id(server.AddMonster(user.Id, Djinn, 1, 0, 100));
				common = Convert.ToInt64(server.AddArtefact(user.Id, "gacha_artefact_01")["id"]);
				rare = Convert.ToInt64(server.AddArtefact(user.Id, "bm_artefact_01")["id"]);
			});
			StandInServer.User user = TestGame.ServerUser(m_server);
			long soft = user.Wallet["soft"];
			UIMonsterArtefact panel = TestGame.Screen<UIMonsterArtefact>(ArtefactPanel);
			UIArtefactChange change = panel.ArtefactChange;
			panel.Init(Details(Mine(id)), Mine(id).Element);
			UIArtefact shown = change.ArtefactsList[0];
			Func<long, Artefact> owned = artefact => TestGame.Player.Artefacts.Find(a => a.Identifier == artefact);
			// The artefact inventory must be initialised before its Owned count is read.
			TestGame.RunUntil(() => Singleton<ArtefactsInventory>.Instance.Initialized);
			Assert.Equal(2, Singleton<ArtefactsInventory>.Instance.Owned.Count);

			// Opening the change list shows the rare artefact first. Toggling it on equips it on
			// the client and on the server, where "a" holds its id.
			panel.UIChange();
			Assert.Same(owned(rare), shown.Artefact);
			shown.UIToggle(true);
			TestGame.RunUntil(() => Mine(id).Artefact != null && !Singleton<ArtefactsInventory>.Instance.ActiveRequest);
			Assert.Equal("bm_artefact_01", Mine(id).Artefact.Identifier);
			Assert.Equal(rare, OnServer(user, id)["a"]);

			// Tabs[0] shows the common artefact. Equipping it swaps it in and leaves the rare one
			// on no monster.
			change.Tabs[0].UIClicked();
			Assert.Same(owned(common), shown.Artefact);
			shown.UIToggle(true);
			TestGame.RunUntil(() => Mine(id).Artefact.Identifier == "gacha_artefact_01" && !Singleton<ArtefactsInventory>.Instance.ActiveRequest);
			Assert.Equal(common, OnServer(user, id)["a"]);
			Assert.Null(owned(rare).MonsterDefinition);
			Assert.True(panel.PanelSelected.activeSelf);

			// Tabs[1] shows the rare artefact, now free. Selling it through the confirm dialog
			// pays StandInServer.ArtefactSellPrice in soft currency and leaves the common one as
			// the only armoury artefact.
			change.Tabs[1].UIClicked();
			shown.UISell();
			change.ConfirmSelling.UIClick(true);
			TestGame.RunUntil(() => TestGame.Player.Artefacts.Count == 1);
			Assert.Equal(soft + StandInServer.ArtefactSellPrice, user.Wallet["soft"]);
			Assert.Equal(common, Assert.Single(m_server.ArmouryOf(user.Id).Artefacts)["id"]);
		}

		[Fact]
		public void SkipCostIsTheTimeLeftAtLeastOneTimesTheRateRoundedUp()
		{
			// With Skip 0.5, the asserts match the time raised to at least 1, times 0.5, rounded
			// up: 0 gives 1, 1.5 gives 0.75 and so 1, and 60 gives 30.
			MonsterEvoDefinition evo = new MonsterEvoDefinition() { Skip = 0.5f };

			Assert.Equal(1, evo.CalculateSkipCost(0));
			Assert.Equal(1, evo.CalculateSkipCost(1.5));
			Assert.Equal(30, evo.CalculateSkipCost(60));
		}
	}
}
