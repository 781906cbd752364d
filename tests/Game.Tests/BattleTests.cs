/*
 * Tests the battle code through xUnit facts run in the "Engine" collection. The small facts build
 * single parts (Health, Element, Board, MonsterBoardSkills, MonsterAI, MonsterAttack,
 * SkillBehaviour) with the helper factories below and check their rules directly. The larger facts
 * log a player in with LogIn, build a window flow with GameFlow, assemble screens by hand through
 * TestGame.Make, SetField and Join, and drive whole battles frame by frame with Play. All but the
 * element fact begin from Engine.Reset or LogIn. Every fact that starts a server stops it at its
 * end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelriLor.Core;
using Game.Tests;
using MM.Online;
using StandIn.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The "Engine" collection makes xUnit run these facts one at a time rather than in parallel with
/// the others in that collection. This matters because they share Engine, Time.timeScale,
/// singletons and static events.
/// </summary>
[Collection("Engine")]
public class BattleTests
{
	/// <summary>
	/// Builds an element that lists a single multiplier, 1.5 against the type it beats. Any other
	/// element it meets is left unlisted, which the element fact shows yields the neutral 1.0.
	/// </summary>
	static Element MakeElement(Element.Type type, Element.Type beats)
	{
		return new Element
		{
			Identifier = type,
			ElementMultipliers = new List<Element.ElementMultiplier>
			{
				new Element.ElementMultiplier { Type = beats, Multiplier = 1.5f },
			},
		};
	}

	/// <summary>
	/// Health starts at 30 of 100. Healing 90.9 would reach 120.9, so the check that it lands on
	/// 100 proves healing is clamped at the maximum.
	/// </summary>
	[Fact]
	public void HealthClampsChangesAndAsksBeforeDying()
	{
		Engine.Reset();
		Health health = new GameObject("monster").AddComponent<Health>();
		health.Construct(30, 100);
		int died = 0;
		// Counts Died events so the fact can tell a vetoed death from a real one.
		health.Died += h => died++;

		health.Heal(90.9f);
		Assert.Equal(100, health.CurrentHealth);

		// With AboutToDie answering false, the 250 damage below is refused entirely: health stays
		// at 100 instead of being clamped to zero, and Died is not raised.
		health.AboutToDie = (h, damage) => false;
		health.Damage(250f);
		Assert.Equal(100, health.CurrentHealth);
		Assert.Equal(0, died);

		health.AboutToDie = (h, damage) => true;
		// 100 − 9.9 = 90.1. The expected 91 shows that fractional damage leaves the health rounded
		// up to a whole point.
		health.Damage(9.9f);
		Assert.Equal(91, health.CurrentHealth);
		// Now that AboutToDie allows it, overkill damage kills the monster, and Died fires exactly
		// once.
		health.Damage(500f);
		Assert.True(health.Dead);
		Assert.Equal(1, died);
	}

	/// <summary>
	/// Fire lists Earth at 1.5, so fire against earth is 1.5 and Beats is true. Earth lists only
	/// Water, so earth against fire falls back to 1.0 and Beats is false.
	/// </summary>
	[Fact]
	public void ElementMultiplierIsListedOrNeutral()
	{
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);

		Assert.Equal(1.5f, fire.Multiplier(earth));
		Assert.True(fire.Beats(earth));
		Assert.Equal(1.0f, earth.Multiplier(fire));
		Assert.False(earth.Beats(fire));
	}

	/// <summary>
	/// The guard switches on the inactive hit area while it is alive. A tap applies the guard's 2x
	/// time scale. Disposing the guard at the end of the using block puts the scale back to 1 and
	/// hides the area again. Create(null) gives no guard at all.
	/// </summary>
	[Fact]
	public void SpeedUpGuardSpeedsUpOnTapAndPutsTheTimeScaleBack()
	{
		Engine.Reset();
		// Pins the starting scale to 1, so the check after the using block proves the scale was
		// restored rather than merely left at a default.
		Time.timeScale = 1f;
		Button hitArea = new GameObject("skip").AddComponent<Button>();
		hitArea.gameObject.SetActive(false);

		using (SpeedUpSkipGuard guard = new SpeedUpSkipGuard(hitArea, 2f))
		{
			Assert.True(hitArea.gameObject.activeSelf);
			hitArea.onClick.Invoke();
			Assert.Equal(2f, Time.timeScale);
		}

		Assert.Equal(1f, Time.timeScale);
		Assert.False(hitArea.gameObject.activeSelf);
		Assert.Null(SpeedUpSkipGuard.Create(null));
	}

	/// <summary>
	/// Two frames after a strong rumble the monster is off its rest position. Thirty frames later
	/// it is back exactly at (1, 2, 0), so the rumble ends where it started.
	/// </summary>
	[Fact]
	public void RumbleShakesTheMonsterAndReturnsItToRest()
	{
		Engine.Reset();
		MonsterRumbler rumbler = new GameObject("monster").AddComponent<MonsterRumbler>();
		rumbler.transform.localPosition = new Vector3(1, 2, 0);

		rumbler.DoStrongRumble(0.1f);
		Engine.RunFrames(2);
		Assert.NotEqual(new Vector3(1, 2, 0), rumbler.transform.localPosition);

		Engine.RunFrames(30);
		Assert.Equal(new Vector3(1, 2, 0), rumbler.transform.localPosition);
	}

	/// <summary>
	/// Stop destroys the effect's own GameObject. Unity performs the destroy at the end of the
	/// frame, and its overloaded == then reports the destroyed component as null. That is why the
	/// check compares with == only after RunFrames(1).
	/// </summary>
	[Fact]
	public void GameObjectEffectRemovesItselfOnStop()
	{
		Engine.Reset();
		GameObjectEffect effect = new GameObject("effect").AddComponent<GameObjectEffect>();
		// The effect is driven through the Effect type, so the fact exercises the Start and Stop
		// that callers holding an Effect reach.
		Effect asEffect = effect;

		asEffect.Start();
		Assert.True(effect != null);
		asEffect.Stop();
		Engine.RunFrames(1);
		Assert.True(effect == null);
	}

	/// <summary>
	/// Builds a bare monster by hand, without a prefab. Each MonsterType multiplier is 1, so the
	/// damage, armour, critical and health passed in are the numbers the facts work their expected
	/// values from.
	/// </summary>
	static Monster MakeMonster(Element element, float damage, float armour, float critical, int health = 100)
	{
		Monster monster = new GameObject("monster").AddComponent<Monster>();
		monster.Definition = new Definitions.MonsterDefinition(
			new Definitions.MonsterDescription { Identifier = "M", Element = element },
			new Definitions.MonsterType { DamageMultiplier = 1f, ArmourDamageInverseMultiplier = 1f, CriticalChanceMultiplier = 1f, HealthMultiplier = 1f },
			new Definitions.MonsterSubtype { Damage = damage, Armour = armour, Critical = critical, Health = health },
			null);
		// The element is set both on the description and on the monster itself. Element matchups
		// and gem charging read the monster's own field.
		monster.Element = element;
		monster.Health = monster.gameObject.AddComponent<Health>();
		// Construct(health, health) starts the monster at full health. For example, a monster made
		// with 100 health that takes Damage(80f) is left at 20.
		monster.Health.Construct(health, health);
		monster.Stats = new MonsterStats(monster);
		monster.ActivatedSkills = new MonsterActivatedSkills(monster);
		return monster;
	}

	/// <summary>
	/// The grid is indexed [column, row], with row 0 at the bottom.
	/// </summary>
	static Gem PlaceGem(Gem[,] grid, Element element, int column, int row)
	{
		Gem gem = new GameObject("gem").AddComponent<Gem>();
		gem.Element = element;
		gem.Column = column;
		gem.Row = row;
		// Each gem gets its own Block instance, so a single gem's MatchingAllowed can be switched
		// off without affecting the rest.
		gem.Block = ScriptableObject.CreateInstance<Block>();
		grid[column, row] = gem;
		return gem;
	}

	/// <summary>
	/// Starting from (0,2), the match spreads to (1,2) side by side, then to (1,1) diagonally, then
	/// to (2,0) diagonally from (1,1), giving 4 gems. (3,1) is also fire and diagonal to (2,0), but
	/// its block forbids matching, so it is left out.
	/// </summary>
	[Fact]
	public void AMatchTakesEveryTouchingGemOfItsElementDiagonalsIncluded()
	{
		Engine.Reset();
		new GameObject("factory").AddComponent<GemFactory>();
		Board board = new GameObject("board").AddComponent<Board>();
		Gem[,] grid = new Gem[4, 3];
		// Board keeps its gems in a private field, so the hand-built 4×3 grid is put in by
		// reflection.
		typeof(Board).GetField("m_gems", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(board, grid);
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element water = MakeElement(Element.Type.Water, Element.Type.Fire);

		// F F W W
		// W F W F
		// W W F W   (row 0 at the bottom)
		Gem start = PlaceGem(grid, fire, 0, 2);
		PlaceGem(grid, fire, 1, 2);
		PlaceGem(grid, fire, 1, 1);
		PlaceGem(grid, fire, 2, 0);
		PlaceGem(grid, fire, 3, 1).Block.MatchingAllowed = false;
		foreach (var (c, r) in new[] { (2, 2), (3, 2), (0, 1), (2, 1), (0, 0), (1, 0), (3, 0) })
		{
			PlaceGem(grid, water, c, r);
		}

		// The list is seeded with the start gem, and FindMatches adds to it. The expected count of
		// 4 therefore includes the start.
		List<Gem> matches = new List<Gem> { start };
		board.FindMatches(start, matches);

		Assert.Equal(4, matches.Count);
		Assert.Contains(grid[2, 0], matches);
		Assert.DoesNotContain(grid[3, 1], matches);
	}

	/// <summary>
	/// The skills are sorted before lookup. A count of 3 is below the smallest cost of 4, so it
	/// gets nothing. Counts 4 and 6 afford only SMALL_CROSS, and 12 reaches CROSS at 7. The gem
	/// takes the owning monster's element, Earth.
	/// </summary>
	[Fact]
	public void TheBiggestAffordablePowerGemComesFromTheMatchCount()
	{
		Engine.Reset();
		Monster monster = MakeMonster(MakeElement(Element.Type.Earth, Element.Type.Water), 10f, 0f, 0f);
		monster.BoardSkills = new MonsterBoardSkills();
		monster.BoardSkills.Add(new Skills.MonsterBoardSkill().Construct(monster, "CROSS", 7));
		monster.BoardSkills.Add(new Skills.MonsterBoardSkill().Construct(monster, "SMALL_CROSS", 4));
		monster.BoardSkills.Sort();

		Assert.Null(monster.BoardSkills.GetPowerGem(3));
		Assert.Equal("SMALL_CROSS", monster.BoardSkills.GetPowerGem(4).Identifier);
		Assert.Equal("SMALL_CROSS", monster.BoardSkills.GetPowerGem(6).Identifier);
		Assert.Equal("CROSS", monster.BoardSkills.GetPowerGem(12).Identifier);
		Assert.Equal(Element.Type.Earth, monster.BoardSkills.GetPowerGem(12).ElementType);
		// CreatePowerGemFromMatch gives no gem when its last argument is null.
		Assert.Null(new GameObject("factory").AddComponent<GemFactory>().CreatePowerGemFromMatch(9, 0, 0, null));
	}

	/// <summary>
	/// Fire beats earth, so fire against earth is Good. Water against earth is Neutral even though
	/// earth beats water, so the matchup is judged only by what the attacker beats.
	/// </summary>
	[Fact]
	public void TheOpponentAttacksWithItsBestMatchupAndHitsTheWeakestTarget()
	{
		Engine.Reset();
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);
		Element water = MakeElement(Element.Type.Water, Element.Type.Fire);
		AI.Definition elementMinded = new AI.Definition { Damage = 1f, Good = 5f, Bad = -5f };
		// These weights make lower health and lower armour score higher, so the finisher prefers
		// the weakest target.
		AI.Definition finisher = new AI.Definition { Health = -10f, Armour = -1f };

		Monster strongWater = MakeMonster(water, 30f, 0f, 0f);
		Monster weakFire = MakeMonster(fire, 10f, 0f, 0f);
		strongWater.DefinitionBestAttacker = elementMinded;
		weakFire.DefinitionBestAttacker = elementMinded;
		weakFire.DefinitionBestTarget = finisher;
		Monster earthDefender = MakeMonster(earth, 10f, 5f, 0f);
		Monster woundedEarth = MakeMonster(earth, 10f, 5f, 0f);
		// woundedEarth drops from 100 to 20, while earthDefender stays at 100 with the same
		// armour. This is the difference that makes GetBestTarget pick woundedEarth.
		woundedEarth.Health.Damage(80f);
		List<Monster> defenders = new List<Monster> { earthDefender, woundedEarth };

		Assert.Equal(AI.Element.Good, MonsterAI.Matchup(weakFire, earthDefender));
		Assert.Equal(AI.Element.Neutral, MonsterAI.Matchup(strongWater, earthDefender));
		// weakFire is chosen even though it has a third of strongWater's 30 damage. Under
		// elementMinded, the Good matchup weight of 5 outweighs the damage weight.
		Assert.Same(weakFire, MonsterAI.GetBestAttacker(new List<Monster> { strongWater, weakFire }, defenders));
		Assert.Same(woundedEarth, MonsterAI.GetBestTarget(weakFire, defenders));
		// With a null definition to weigh by, the weight is 0.
		Assert.Equal(0f, MonsterAI.Weigh(null, weakFire, defenders, AI.Element.Good));
	}

	/// <summary>
	/// A player who has won the first nodes; one who has won the whole normal map (every tutorial gate passed) has
	/// the hard difficulty open.
	/// </summary>
	static StandInServer LogIn(int nodesWon, bool normalWon = false)
	{
		StandInServer server = TestGame.Start((s, user) =>
		{
			// Marks nodes 1 to nodesWon as won with three stars, both in the user's star table and
			// in the map's node entries.
			for (long node = 1; node <= nodesWon; ++node)
			{
				user.MapStars[node] = 3;
				s.MapOf(user.Id).Nodes["0:" + node] = 0x08 | 0x10 | 3;
			}
			// HighestDifficulty 1 is what opens the hard difficulty for a player who has won the
			// normal map. Otherwise it is 0.
			s.MapOf(user.Id).HighestDifficulty = normalWon ? 1 : 0;
		});
		TestGame.Make<WindowManager>().gameObject.SetActive(true);
		BootLoader boot = SceneSingleton<BootLoader>.Instance;
		// Gives the boot loader's loading screen a Canvas and the spinner a "LoadingScreen" prefab
		// entry before any flow starts a load through them.
		boot.LoadingScreen.AddComponent<Canvas>();
		boot.GetComponentInChildren<BootSpinner>(true).Prefabs.Add(new PrefabResourceObject { ResourceName = "LoadingScreen" });
		return server;
	}

	/// <summary>
	/// The window flow from the first state into Game (its scene given by scene, if any) and on to its ends.
	/// </summary>
	static FlowMachine GameFlow(string first, Action<UnityEngine.SceneManagement.Scene> scene, params string[] next)
	{
		FlowMachine flow = ScriptableObject.CreateInstance<FlowMachine>();
		// The chain runs first, then each of next in order. For example, ("MonsterSelect", …,
		// "Helper", "Boost") gives MonsterSelect → Helper → Boost.
		string[] steps = new[] { first }.Concat(next).ToArray();
		for (int i = 0; i < steps.Length; i++)
		{
			// Each step is given Game as a target, and every step except the last also gets a Next
			// trigger to the step after it.
			State step = TestGame.AddState(flow, steps[i], null, "Game");
			if (i + 1 < steps.Length)
			{
				Trigger onNext = TestGame.Asset<Trigger>("Next");
				TestGame.AddTrigger(step, onNext, steps[i + 1]);
				onNext.name = "Next";
			}
		}
		State game = TestGame.AddState(flow, "Game", null, "Won", "Lost", "Exit");
		// Without a scene callback, the Game state loads nothing, which suits facts that build
		// their own Battle. With one, entering Game loads a scene named "Game", and the engine
		// runs the callback on it.
		if (scene != null)
		{
			SceneStateBehaviour loader = ScriptableObject.CreateInstance<SceneStateBehaviour>();
			TestGame.SetField(loader, "m_sceneName", "Game");
			Engine.SceneContent["Game"] = scene;
			TestGame.SetField(game, "m_behaviour", loader);
		}
		// Won ends either in CaptureMonsterFailed or, on the typed CaptureMonsterSuccessful
		// trigger, in CaptureMonsterSuccessful. Lost, Exit and both capture states are added with
		// no targets of their own.
		State won = TestGame.AddState(flow, "Won", null, "CaptureMonsterFailed");
		TestGame.AddTrigger(won, TestGame.Asset<TriggerType<NewMonsterContext>>("CaptureMonsterSuccessful"), "CaptureMonsterSuccessful");
		TestGame.AddState(flow, "CaptureMonsterSuccessful", null);
		TestGame.AddState(flow, "CaptureMonsterFailed", null);
		TestGame.AddState(flow, "Lost", null);
		TestGame.AddState(flow, "Exit", null);
		return flow;
	}

	/// <summary>
	/// A player who has won node 1 starts node 2 from BattleContext.StartBattle, as MonsterSelectContext.Commit does,
	/// and the flow reaches the Game state.
	/// </summary>
	static StandInServer StartNodeTwo(out WindowFlow windows, Action<UnityEngine.SceneManagement.Scene> scene = null)
	{
		// LogIn(1) wins only node 1. Nodes[1] is the map's second node, the one this battle
		// enters.
		StandInServer server = LogIn(1);
		windows = TestGame.StartFlow(GameFlow("Map", scene), "Map");

		PlayerState player = PlayerState.Instance;
		MapNode node = player.Map.City.Nodes[1];
		BattleContext context = Singleton<BattleContext>.Instance;
		context.SetupBattle(node);
		// The lineup is replaced with all of the player's monsters, standing in for the picks that
		// the lineup window would commit.
		context.PlayerMonsterDefinitions.Clear();
		context.PlayerMonsterDefinitions.AddRange(player.Monsters);
		context.StartBattle();
		WindowFlow flowOwner = windows;
		// Gives the flow up to 600 frames to reach Game. The fact fails here if it does not.
		Assert.True(Engine.RunUntil(() => flowOwner.ActiveState.Name == "Game", 600));
		return server;
	}

	/// <summary>
	/// Drives a lost result straight through WaveBattleOver, without playing the board. The checks
	/// show the loss is sent to the server, clears the server's battle record, awards no stars for
	/// node 2, and moves the window flow to Lost.
	/// </summary>
	[Fact]
	public void ALostBattleSubmitsFinishesAndOpensTheLostWindow()
	{
		StandInServer server = StartNodeTwo(out WindowFlow windows);
		GameObject game = new GameObject("Game");
		// Unity waits to run Awake on a component added to an inactive object until the object is
		// activated. Battle therefore wakes only once it is in place on the object.
		game.SetActive(false);
		Battle battle = game.AddComponent<Battle>();
		game.SetActive(true);

		battle.StartCoroutine(battle.WaveBattleOver(BattleVictoryType.Lost, null, 0));
		Assert.True(Engine.RunUntil(() => windows.ActiveState.Name == "Lost", 600));
		Assert.Equal(Player.Type.Opponent, Singleton<BattleContext>.Instance.Winner);
		Assert.Equal(BattleVictoryType.Lost, BattleResults.Instance.VictoryType);
		Assert.False(BattleResults.Instance.Aborted);
		Assert.Null(TestGame.ServerUser(server).Battle);
		Assert.False(TestGame.ServerUser(server).MapStars.ContainsKey(2));
		Assert.Contains("mm/battle/complete_wave", server.Calls);
		server.Stop();
	}

	/// <summary>
	/// StartBattle into node 2 with the Game scene (tests' Resources/Scenes/Game.json) loaded, until the battle runs.
	/// </summary>
	static Battle OpenGameScene(out StandInServer server, out WindowFlow windows)
	{
		Battle battle = null;
		// The scene callback instantiates the Game prefab from Resources and keeps its Battle,
		// which starts out inactive. The loop below waits for that Battle to become active and
		// enabled.
		server = StartNodeTwo(out windows, scene => battle = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Game")).GetComponentInChildren<Battle>(true));
		TestGame.RunUntil(() => battle != null && battle.isActiveAndEnabled);
		return battle;
	}

	/// <summary>
	/// Plays the human's side: picks, matches gems through the board's touch events, attacks when out of turns, taps a
	/// target when there are several and taps through the skip area, until done() or the Game state is left.
	/// </summary>
	static bool Play(Battle battle, WindowFlow windows, Func<bool> done)
	{
		HumanPlayer human = battle.GetComponent<HumanPlayer>();
		BattleFlow flow = battle.GetComponent<BattleFlow>();
		Board board = battle.Board;
		BoardEventSystem touch = board.GetComponentInChildren<BoardEventSystem>();
		Button skip = battle.transform.Find("Anim/SkipHitArea").GetComponent<Button>();
		// A single cluster list is shared by every CheckMatch call made while this battle is
		// played.
		List<Gem> cluster = new List<Gem>();
		// The predicate runs once per frame, for at most 20000 frames. Play returns true when it
		// stopped for any reason other than running out of frames.
		return Engine.RunUntil(() =>
		{
			if (skip.gameObject.activeInHierarchy)
			{
				// Tapping whatever is showing in the skip area keeps animations from holding up
				// the loop.
				skip.onClick.Invoke();
			}
			// While the opponent attacks, the loop only waits. The attacker check is left out of
			// the value returned, so the opponent's turn does not end Play.
			if (done() || windows.ActiveState.Name != "Game" || Engine.Exceptions.Count > 0 || battle.AttackerPlayer != Player.Type.Human)
			{
				return done() || windows.ActiveState.Name != "Game" || Engine.Exceptions.Count > 0;
			}
			if (flow.CurrentState == BattleFlow.State.PickStart)
			{
				// In the pick phase, every living player card is pressed.
				battle.PlayerMonsters.Where(m => m.Health.Alive).ToList().ForEach(m => m.MonstersCard.CardPressed?.Invoke(m.MonstersCard));
			}
			else if (flow.CurrentState == BattleFlow.State.BoardStart && !board.Locked && !board.Busy && !human.LockAllActions && !skip.gameObject.activeInHierarchy && battle.PlayerMonsters.Any(m => m.Health.Alive && m.ActivatedSkills.SelectedSkill.Charged))
			{
				// A charged skill is cast before any further gem is matched, but only once the
				// board is idle and the skip area is hidden.
				battle.PlayerMonsters.First(m => m.Health.Alive && m.ActivatedSkills.SelectedSkill.Charged).MonstersCard.OnSkillPressed();
			}
			else if (flow.CurrentState == BattleFlow.State.BoardStart && human.RemainingTurnCount > 0 && !board.Locked && !board.Busy)
			{
				// Taps the first gem that has a match. Pointer down and up on the same gem count
				// as a tap, not a swipe.
				Gem gem = board.GetCurrentGems().FirstOrDefault(g => g != null && board.CheckMatch(g, cluster));
				touch.OnPointerDown(gem);
				touch.OnPointerUp(gem);
			}
			else if (flow.CurrentState == BattleFlow.State.BoardStart && human.RemainingTurnCount == 0)
			{
				// Once the turns run out, the current monster attacks.
				battle.PlayerMonster.MonstersCard.AttackPressed?.Invoke(battle.PlayerMonster);
			}
			else if (flow.CurrentState == BattleFlow.State.CombatStart)
			{
				// In the combat phase, every living opponent card is pressed, which taps a target
				// when there are several to choose from.
				battle.OpponentMonsters.Where(m => m.Health.Alive).ToList().ForEach(m => m.MonstersCard.CardPressed?.Invoke(m.MonstersCard));
			}
			return false;
		}, 20000);
	}

	/// <summary>
	/// The monster portrait prefab as the screens hold it: blank art, its animator and its tier stars.
	/// </summary>
	static MonsterPortrait Portrait(MonsterPortrait portrait)
	{
		portrait.gameObject.AddComponent<Animator>();
		UITierStars stars = TestGame.Make<UITierStars>();
		stars.transform.SetParent(portrait.transform, false);
		// Seven inner and seven outer star images are added.
		stars.StarContainer = new StarContainer
		{
			InnerStars = Enumerable.Range(0, 7).Select(i => new GameObject("Star").AddComponent<Image>()).ToArray(),
			OuterStars = Enumerable.Range(0, 7).Select(i => new GameObject("Outline").AddComponent<Image>()).ToArray(),
		};
		stars.gameObject.SetActive(true);
		return portrait;
	}

	/// <summary>
	/// Each UberButton of a screen with the Button and Animator its prefab holds.
	/// </summary>
	static T Buttons<T>(T screen) where T : Component
	{
		// Buttons that already have an Animator are skipped. This keeps the Animator from being
		// added a second time when a screen passes through Buttons again.
		foreach (UberButton button in screen.GetComponentsInChildren<UberButton>(true).Where(b => !b.GetComponent<Animator>()))
		{
			button.gameObject.AddComponent<Animator>();
			button.gameObject.AddComponent<Button>();
		}
		return screen;
	}

	static List<MonsterSelectSlot> Slots(int count)
	{
		// Each slot is made at depth 1 and switched on before it is handed to a populator.
		return Enumerable.Range(0, count).Select(i => TestGame.Make<MonsterSelectSlot>(depth: 1)).Select(slot => { slot.gameObject.SetActive(true); return slot; }).ToList();
	}

	/// <summary>
	/// Sets a screen's field to another scene object, leaving the placeholder Make gave it inactive.
	/// </summary>
	static void Join(Component owner, string field, Component value)
	{
		Component placeholder = TestGame.GetField<Component>(owner, field);
		// The placeholder is hidden only if it sits on a different object from the new value and
		// from the owner itself. Hiding a placeholder that shares an object with either would hide
		// the live screen. A null value always hides a placeholder that exists.
		if (placeholder && (!value || placeholder.gameObject != value.gameObject) && placeholder.gameObject != owner.gameObject)
		{
			placeholder.gameObject.SetActive(false);
		}
		TestGame.SetField(owner, field, value);
	}

	/// <summary>
	/// One picker of the lineup window under its screen: its collection (the given populator) and its lineup, three
	/// slots each.
	/// </summary>
	static NewMonsterSelectContext Picker(Component screen, MonsterPortrait portrait, NewMonsterSelectPopulator collection)
	{
		NewMonsterSelectContext picker = TestGame.Make<NewMonsterSelectContext>(depth: 0);
		NewMonsterSelectLineupPopulator lineup = TestGame.Make<NewMonsterSelectLineupPopulator>(depth: 0);
		// Gives the collection and the lineup three slots each.
		TestGame.SetField(collection, "m_portraitHolders", Slots(3));
		TestGame.SetField(lineup, "m_portraitSlots", Slots(3));
		// Clears the collection's paging navigation and hides the placeholder that was made for
		// it.
		Join(collection, "m_pagingNavigation", null);
		foreach (Component part in new Component[] { collection, lineup })
		{
			TestGame.SetField(part, "m_monsterPortaitPrefab", portrait);
			// Both populators report to the same picker context.
			Join(part, "m_context", picker);
			part.transform.SetParent(picker.transform, false);
			part.gameObject.SetActive(true);
		}
		TestGame.SetField(picker, "m_populator", collection);
		TestGame.SetField(picker, "m_playerLineup", lineup);
		picker.transform.SetParent(screen.transform, false);
		picker.gameObject.SetActive(true);
		return picker;
	}

	/// <summary>
	/// The lineup window as its scene holds it: the player's picker, the helper screen (HelperContext and its
	/// HelperSelectPopulator, the helpers' picker) and the boost screen, each inactive until its state shows it.
	/// </summary>
	static MonsterSelectContext LineUp(FlowMachine flow, out HelperContext helpers, out BoostMonstersScreen boost)
	{
		// Creates the object pool, resource loader and audio manager that the screens' portraits
		// and buttons use once they are active.
		new GameObject("Pool").AddComponent<ObjectPool>();
		TestGame.Make<CascadedResourceLoader>().gameObject.SetActive(true);
		TestGame.Make<AudioTriggerManager>().gameObject.SetActive(true);
		MonsterPortrait portrait = Portrait(TestGame.Make<MonsterPortrait>());
		MonsterSelectContext lineup = Buttons(TestGame.Make<MonsterSelectContext>());
		// The lineup's window scene is pointed at the fact's flow, so the lineup's Next and Battle
		// buttons move that flow forward.
		TestGame.GetField<WindowScene>(lineup, "m_windowScene").WindowFlow = flow;
		helpers = TestGame.Make<HelperContext>(depth: 0);
		HelperSelectPopulator helperSelect = Buttons(TestGame.Make<HelperSelectPopulator>());
		// Links the helper select both to the lineup and to its helper alliance, so a mercenary
		// chosen there reaches the lineup.
		Join(helperSelect, "m_monsterContext", lineup);
		Join(TestGame.GetField<HelperAlliance>(helperSelect, "m_helperAlliance"), "m_helperSelect", helperSelect);
		TestGame.Make<MMAdvertising>().gameObject.SetActive(true);
		TestGame.Make<TutorialView>().gameObject.SetActive(true);
		TestGame.SetField(helpers, "m_helperSelectPopulator", helperSelect);
		Join(lineup, "m_playerMonstersContext", Picker(lineup, portrait, TestGame.Make<NewMonsterSelectPopulator>(depth: 0)));
		Join(lineup, "m_helperMonstersContext", Picker(helpers, portrait, helperSelect));
		boost = Buttons(TestGame.Make<BoostMonstersScreen>());
		Join(boost, "Context", lineup);
		// The boost slider gets five on and five off markers.
		TestGame.SetField(boost, "m_boostSliderEnabledValues", Enumerable.Range(0, 5).Select(i => new GameObject("On")).ToList());
		TestGame.SetField(boost, "m_boostSliderDisabledValues", Enumerable.Range(0, 5).Select(i => new GameObject("Off")).ToList());
		return lineup;
	}

	/// <summary>
	/// A whole battle past the tutorial (the whole normal map won), node 5 from its lineup: the player lends a monster
	/// as their own helper, picks two monsters, pays for another mercenary than the one the server offers and takes
	/// it, boosts the team for a boost potion and commits; StartBattle enters the node on the server and the Game
	/// scene loads. The player plays both waves, casting each skill its gems charge, through the opponent's board
	/// turns (its gem pops charge its attack and skill) to the won result: stars, experience and coins. A high-chance
	/// roll then captures the opponent the server offered.
	/// </summary>
	[Fact]
	public void ABattleFromTheLineupIsBoostedHelpedWonAndCaptured()
	{
		Battle battle = null;
		// All five nodes are won and the normal map is complete. Nodes[4] below is therefore node
		// 5, which the server records as node 5.
		StandInServer server = LogIn(5, true);
		StandInServer.User user = TestGame.ServerUser(server);
		// One potion under "s" is the only one the player has. The boost later brings it down to
		// 0.
		server.ArmouryOf(user.Id).Potions["s"] = 1;
		// Sets the server's high capture chance to 1, so the high-chance roll at the end captures
		// the offered monster.
		server.HighCaptureChance = 1;
		FlowMachine flow = GameFlow("MonsterSelect", scene => battle = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Game")).GetComponentInChildren<Battle>(true), "Helper", "Boost");
		WindowFlow windows = TestGame.StartFlow(flow, "MonsterSelect");
		BattleContext context = Singleton<BattleContext>.Instance;
		context.SetupBattle(PlayerState.Instance.Map.City.Nodes[4]);

		// A request to make -1 the friend helper fails and comes back with a status. This checks
		// that the request path reports errors before a real helper is lent.
		MM.Online.Requests.FriendHelperSet refused = MM.Online.Requests.Friend.SetFriendHelper(-1);
		TestGame.Run(refused);
		Assert.False(refused.IsSuccessful);
		Assert.NotNull(refused.Status);

		Definitions.MonsterDefinition lent = PlayerState.Instance.Monsters[2];
		MonsterDetailHelperPopulator lend = Buttons(TestGame.Make<MonsterDetailHelperPopulator>());
		lend.gameObject.SetActive(true);
		lend.Populate(lent);
		// Presses the set-helper button inside a frame and waits until the inventory holds the
		// lent monster. Everything after this relies on the lent monster being registered.
		TestGame.Run(Press(TestGame.GetField<UberButton>(lend, "m_setHelperButton").Button.onClick.Invoke));
		TestGame.RunUntil(() => PlayerState.Instance.Inventory.HelperMonster == lent);

		MonsterSelectContext lineup = LineUp(flow, out HelperContext helpers, out BoostMonstersScreen boost);
		UberButton next = TestGame.GetField<UberButton>(lineup, "m_nextButton");
		lineup.gameObject.SetActive(true);
		NewMonsterSelectContext players = TestGame.GetField<NewMonsterSelectContext>(lineup, "m_playerMonstersContext");
		// Picks the first two collection slots. Two picks are enough to bring up Next.
		players.CollectionSlots.Take(2).ToList().ForEach(slot => TestGame.Run(Press(slot.Portrait.OnClicked)));
		Assert.True(next.gameObject.activeSelf);
		TestGame.Run(Press(next.Button.onClick.Invoke));
		TestGame.RunUntil(() => windows.ActiveState.Name == "Helper");
		helpers.gameObject.SetActive(true);
		HelperSelectPopulator helperSelect = helpers.GetComponentInChildren<HelperSelectPopulator>(true);
		// Waits until a stranger is offered and the refresh button is ready to press. Refreshing
		// any earlier would not replace an offer.
		TestGame.RunUntil(() => !helperSelect.StrangerSlot.Empty && TestGame.GetField<UberButton>(helperSelect, "m_mercRefreshButton").ButtonState == ButtonType.Normal);
		Definitions.MonsterDefinition offered = helperSelect.StrangerSlot.Portrait.Monster;
		long premium = user.Wallet["premium"];
		TestGame.Run(Press(helperSelect.RefreshMercMonsterClicked));
		TestGame.RunUntil(() => !helperSelect.StrangerSlot.Empty && helperSelect.StrangerSlot.Portrait.Monster != offered);
		// The refresh costs 5 premium on the server and yields a different mercenary.
		Assert.Equal(premium - 5, user.Wallet["premium"]);
		Definitions.MonsterDefinition mercenary = helperSelect.StrangerSlot.Portrait.Monster;
		Assert.NotEqual(offered.MonsterIdentifier, mercenary.MonsterIdentifier);
		Assert.Equal(Definitions.HelperType.Mercenary, mercenary.HelperType);
		TestGame.Run(Press(helperSelect.StrangerSlot.Portrait.OnClicked));
		TestGame.Run(Press(next.Button.onClick.Invoke));
		TestGame.RunUntil(() => windows.ActiveState.Name == "Boost");
		helpers.gameObject.SetActive(false);
		boost.gameObject.SetActive(true);
		TestGame.Run(Press(TestGame.GetField<UberButton>(boost, "m_boostStatsButton").Button.onClick.Invoke));
		// Boosting takes the level to 1 and spends the single "s" potion. Each selected monster
		// gets one of each of the four level 1 boosts, in the order damage, crit, armour, max
		// health.
		TestGame.RunUntil(() => lineup.BoostLevel == 1);
		Assert.Equal(0, server.ArmouryOf(user.Id).Potions["s"]);
		Assert.Same(lent, PlayerState.Instance.Inventory.HelperMonster);
		Assert.All(lineup.AllSelectedMonsters(), m => Assert.Equal(new[] { "BOOST_DAMAGE_LEVEL_1", "BOOST_CRIT_LEVEL_1", "BOOST_ARMOUR_LEVEL_1", "BOOST_MAX_HEALTH_LEVEL_1" }, m.PassiveBoostSkillDefinitions.Select(p => p.Identifier)));
		TestGame.Run(Press(TestGame.GetField<UberButton>(lineup, "m_battleButton").Button.onClick.Invoke));
		TestGame.RunUntil(() => battle != null && battle.isActiveAndEnabled);

		Assert.True(context.StartSuccessful);
		Assert.Equal(5L, user.Battle["node"]);
		Assert.Equal(2, context.TotalWaves);
		Assert.Equal(Definitions.HelperType.Mercenary, context.HelperMonsterType);
		// The battle's player monsters match the lineup's selection, in the same order.
		Assert.Equal(lineup.AllSelectedMonsters(), battle.PlayerMonsters.Select(m => m.Definition));
		Assert.All(battle.PlayerMonsters, m => Assert.Equal(4, m.PassiveSkills.Count(p => p.Definition.IsBoost)));
		// The soft currency is read from the server before the battle. The check after the battle
		// compares the client's wallet against this value plus 50.
		long soft = user.Wallet["soft"];
		int casts = 0, charged = 0;
		battle.PlayerMonsters.ForEach(m => m.ActivatedSkills.SelectedSkill.SkillActivated += skill => casts++);
		// Counts only increases in charge, so a discharge when a skill is cast does not reduce the
		// count.
		battle.PlayerMonsters.ForEach(m => m.ActivatedSkills.SelectedSkill.SkillChargeChanged += (skill, before, after) => charged += Math.Max(0, after - before));
		BattleFlow battleFlow = battle.GetComponent<BattleFlow>();
		bool opponentsTurn = false, opponentCharged = false;
		// The done callback only records things and always returns false, so Play runs until the
		// flow leaves Game. It records whether the opponent reached combat as attacker and whether
		// any opponent skill gained charge.
		Assert.True(Play(battle, windows, () =>
		{
			opponentsTurn |= battleFlow.CurrentState == BattleFlow.State.CombatStart && battle.AttackerPlayer == Player.Type.Opponent;
			opponentCharged |= battle.OpponentMonsters.Any(m => m.ActivatedSkills.SelectedSkill.CurrentCharge > 0);
			return false;
		}));
		Assert.Empty(Engine.Exceptions);

		Assert.Equal("Won", windows.ActiveState.Name);
		Assert.True(charged > 0 && casts > 0);
		Assert.True(opponentsTurn && opponentCharged);
		Assert.Equal(Player.Type.Human, context.Winner);
		Assert.Equal(BattleVictoryType.Won, BattleResults.Instance.VictoryType);
		Assert.Null(user.Battle);
		Assert.Equal(3, user.MapStars[5]);
		Assert.Equal(3, BattleResults.Instance.Stars);
		// The win gives 3 stars both on the server and in the results, 10 master experience, and
		// 50 soft currency. Experience is given only to the player's own picks, not to the helper.
		Assert.Equal(10, BattleResults.Instance.MasterExperience);
		Assert.Equal(players.SelectedMonsters, BattleResults.Instance.MonstersExperience.Select(e => e.Monster));
		Assert.Equal(soft + 50, PlayerState.Instance.Wallet.SoftCurrency);
		Assert.Equal("IMP_DAMAGE_DARK_GRUNT", BattleResults.Instance.CaptureMonster.MonsterIdentifier);

		premium = user.Wallet["premium"];
		MonsterDrop drop = Buttons(TestGame.Make<MonsterDrop>());
		drop.gameObject.SetActive(true);
		// The high-chance capture costs 20 premium, moves the flow to CaptureMonsterSuccessful,
		// and adds the captured monster, the same instance BattleResults holds, to the player's
		// monsters.
		TestGame.Run(Press(drop.HighChanceButtonClicked));
		TestGame.RunUntil(() => windows.ActiveState.Name == "CaptureMonsterSuccessful");
		Assert.Equal(premium - 20, user.Wallet["premium"]);
		Assert.Contains(PlayerState.Instance.Monsters, m => m.MonsterIdentifier == "IMP_DAMAGE_DARK_GRUNT" && m == BattleResults.Instance.CapturedMonster);
		server.Stop();
	}

	/// <summary>
	/// A button press inside a frame, as the event system makes it (so Destroy waits for the frame's end).
	/// </summary>
	static IEnumerator Press(Action press)
	{
		// Waits one frame before pressing, so the press runs inside a frame as it does when a
		// player taps.
		yield return null;
		press();
	}

	/// <summary>
	/// The debug screen: entering the Debug state shows UIDebug, which fills its grid from the monster data and its
	/// layout list from BoardLayoutsDatabase; Add Random picks three monsters a side, a tap takes one of the player's off
	/// again, and Play starts a DebugBattle of the rest on that layout, won on the board with no server call.
	/// </summary>
	[Fact]
	public void ADebugBattleFromUIDebugIsWonOnTheBoard()
	{
		StandInServer server = LogIn(1);
		Battle battle = null;
		FlowMachine flow = GameFlow("Debug", scene => battle = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Game")).GetComponentInChildren<Battle>(true));
		TestGame.Make<CascadedResourceLoader>().gameObject.SetActive(true);
		// UIDebug is made three levels deep and hidden until the Debug state shows it. It gets
		// four player slots, three opponent slots and the first known layout as its random layout.
		UIDebug debug = TestGame.Make<UIDebug>(depth: 3);
		TestGame.SetField(debug, "m_name", "Debug");
		Portrait(debug.PrefabPortrait);
		debug.WindowRoot.SetActive(false);
		debug.WindowFlow = flow;
		debug.PlayerSlots = Enumerable.Range(0, 4).Select(i => new GameObject("PlayerSlot")).ToList();
		debug.OpponentSlots = Enumerable.Range(0, 3).Select(i => new GameObject("OpponentSlot")).ToList();
		debug.RandomLayout = BoardLayoutsDatabase.Instance.All[0];
		// Wires the player toggle to UITogglePlayer.
		debug.TogglePlayer.onValueChanged.AddListener(debug.UITogglePlayer);
		debug.gameObject.SetActive(true);
		WindowFlow windows = TestGame.StartFlow(flow, "Debug");
		// Waits until the screen shows and its dropdown is filled. The options are the "Select"
		// entry followed by each layout, and the grid has one entry per monster description.
		TestGame.RunUntil(() => debug.Showing && debug.DropdownLayouts.options.Count > 0);
		Assert.Equal(new[] { "Select", "layout1" }, debug.DropdownLayouts.options.Select(o => o.text));
		Assert.Equal(Singleton<MonsterFactory>.Instance.MonstersData.MonsterDescriptions.Count, debug.Grid.transform.childCount);

		TestGame.Run(Press(debug.UIAddRandom));
		MonsterPortrait picked = debug.PlayerSlots[0].GetComponentInChildren<MonsterPortrait>(true);
		// Tapping the first player portrait takes that monster off again. Three random picks less
		// one leave 2, while the opponent keeps three different monsters.
		TestGame.Run(Press(picked.OnClicked));
		Assert.DoesNotContain(picked.Monster, debug.m_playerMonsters);
		Assert.Equal(2, debug.m_playerMonsters.Count);
		Assert.Equal(3, debug.m_opponentMonsters.Select(m => m.MonsterIdentifier).Distinct().Count());
		TestGame.Run(Press(debug.UIPlay));
		TestGame.RunUntil(() => battle != null && battle.isActiveAndEnabled);
		Assert.Equal(BattleType.Debug, Singleton<BattleContext>.Instance.BattleType);
		Assert.Equal(debug.m_playerMonsters, battle.PlayerMonsters.Select(m => m.Definition));
		Assert.All(battle.PlayerMonsters, m => Assert.Equal(Player.Type.Human, m.Definition.Player));
		// Play starts a Debug battle from the remaining picks, all on the human side, and records
		// layout1 as the last layout chosen.
		Assert.Equal("layout1", UIDebug.LastLayoutSelection);

		Assert.True(Play(battle, windows, () => false));
		Assert.Empty(Engine.Exceptions);
		Assert.Equal("Won", windows.ActiveState.Name);
		Assert.Equal(Player.Type.Human, Singleton<BattleContext>.Instance.Winner);
		// A debug battle runs entirely on the client: no server call whose name contains "battle"
		// is made.
		Assert.DoesNotContain(server.Calls, call => call.Contains("battle"));
		server.Stop();
	}

	/// <summary>
	/// A monster falling in the board phase offers its revive; tapping it opens the revive popup, whose accept spends
	/// the health potions on the server and brings the monster back at full health.
	/// </summary>
	[Fact]
	public void AFallenMonsterIsRevivedForHealthPotionsMidBattle()
	{
		Battle battle = OpenGameScene(out StandInServer server, out WindowFlow windows);
		// Gives the player 3 potions under "h", which the revive spends as health potions.
		server.ArmouryOf(TestGame.ServerUser(server).Id).Potions["h"] = 3;
		RevivePopup popup = TestGame.Make<RevivePopup>();
		// Adds Animators to the popup's buttons and empty element lists to its colouring, so the
		// popup can be shown without those prefab parts.
		foreach (UberButton button in popup.GetComponentsInChildren<UberButton>(true))
		{
			button.gameObject.AddComponent<Animator>();
		}
		TestGame.SetField(popup.ElementalColouring, "m_elementalGameObjects", new ElementalColouring.GameObjectElementToggle
		{
			Red = new GameObject[0], Blue = new GameObject[0], Green = new GameObject[0], Yellow = new GameObject[0], Purple = new GameObject[0]
		});
		popup.gameObject.SetActive(true);

		BattleFlow flow = battle.GetComponent<BattleFlow>();
		// Plays until the human's board turn, so the monster falls during the board phase, where
		// the revive is offered.
		Assert.True(Play(battle, windows, () => flow.CurrentState == BattleFlow.State.BoardStart && battle.AttackerPlayer == Player.Type.Human));
		Monster fallen = battle.PlayerMonster;
		fallen.CombatBehaviours.Evading = 0.25f;
		// Twice the maximum health is more than enough to kill the monster. Its 0.25 evasion is
		// cleared by the death.
		fallen.Health.Damage(fallen.Health.MaxHealth * 2);
		Assert.True(fallen.Health.Dead);
		Assert.Equal(0f, fallen.CombatBehaviours.Evading);
		// Lets 90 frames pass so the death's aftermath finishes before the revive is pressed.
		Engine.RunUntil(() => false, 90);
		fallen.MonstersCard.RevivePressed(fallen);
		Assert.True(popup.Canvas.gameObject.activeSelf);
		popup.UIAccept();
		Assert.True(Engine.RunUntil(() => fallen.Health.Alive, 600));
		Assert.Empty(Engine.Exceptions);

		Assert.Equal((int)fallen.Health.MaxHealth, (int)fallen.Health.CurrentHealth);
		Assert.Equal(RevivePopup.UserDecision.Accepted, popup.Decision);
		Assert.False(popup.Canvas.gameObject.activeSelf);
		// Each potion restores HealthPotionValue, rounded up to whole potions. For example, 100
		// max health at 40 a potion takes ceil(2.5) = 3 potions and leaves 0. The server and the
		// client inventory must agree on the count left.
		long left = 3 - (long)Math.Ceiling((double)fallen.Health.MaxHealth / server.HealthPotionValue);
		Assert.Equal(left, server.ArmouryOf(TestGame.ServerUser(server).Id).Potions["h"]);
		Assert.Equal(left, (long)TestGame.Player.Inventory.HealthPotions);
		Assert.Equal("Game", windows.ActiveState.Name);
		server.Stop();
	}

	/// <summary>
	/// A new master (no experience at level 1) wins node 2 on the board; the won state's post-game opens on the results
	/// with the master bar at the level before the battle and, once its stars have appeared, fills it to the experience
	/// the battle gave, with no level-up.
	/// </summary>
	[Fact]
	public void ANewMastersFirstWinReachesThePostGamesMasterLevel()
	{
		Battle battle = OpenGameScene(out StandInServer server, out WindowFlow windows);
		// A new master starts with no experience. After the win, the player's master experience
		// equals what the battle gave.
		Assert.Equal(0, PlayerState.Instance.Levelling.MasterExperience);
		Assert.True(Play(battle, windows, () => false));
		Assert.Equal("Won", windows.ActiveState.Name);
		Assert.Equal(BattleResults.Instance.MasterExperience, PlayerState.Instance.Levelling.MasterExperience);

		bool finished = false, levelledUp = false;
		Action onFinished = () => finished = true;
		Action<int> onLevelledUp = level => levelledUp = true;
		// The events are static, so the handlers are removed in finally. Otherwise they would
		// outlive this fact and fire in later ones.
		MasterLevelUpdater.MasterLevelUpFinished += onFinished;
		MasterLevelUpdater.MasterLevelledUp += onLevelledUp;
		try
		{
			new GameObject("Pool").AddComponent<ObjectPool>();
			TestGame.Make<CascadedResourceLoader>().gameObject.SetActive(true);
			MasterLevelUpdater master = TestGame.Make<MasterLevelUpdater>();
			master.gameObject.SetActive(true);
			PostGamePopulator postGame = TestGame.Make<PostGamePopulator>();
			PostGameExperiencePopulator experience = TestGame.GetField<PostGameExperiencePopulator>(postGame, "m_experiencePopulator");
			NewMonsterSelectPopulator team = TestGame.Make<NewMonsterSelectPopulator>(depth: 0);
			// The experience populator gets a team picker of its own, made from a fresh portrait
			// and a new collection.
			Join(experience, "m_monsterContext", Picker(experience, Portrait(TestGame.Make<MonsterPortrait>()), team));
			Join(experience, "m_populator", team);
			postGame.gameObject.SetActive(true);
			Image bar = TestGame.GetField<Image>(master, "m_playerMasterExperienceBar");
			Assert.Empty(Engine.Exceptions);
			// Before any star appears, the bar shows the level before the battle, which is empty.
			Assert.Equal(0f, bar.fillAmount);

			// The third star appearing starts the fill. The fact then waits for
			// MasterLevelUpFinished.
			postGame.OnStarAppeared(new AnimatorWaitContext { ParamString = "3" });
			TestGame.RunUntil(() => finished);
			Assert.False(levelledUp);
			Assert.Equal("1", TestGame.GetField<Text>(master, "m_playerMasterLevel").text);
			// The bar fills to experience divided by the level's XP, checked to 3 decimal places.
			// For example, 10 of 100 gives 0.1. The level shown stays at 1.
			Assert.Equal(PlayerState.Instance.Levelling.MasterExperience / (float)PlayerState.Instance.Levelling.Definition.XP, bar.fillAmount, 3);
		}
		finally
		{
			MasterLevelUpdater.MasterLevelUpFinished -= onFinished;
			MasterLevelUpdater.MasterLevelledUp -= onLevelledUp;
			server.Stop();
		}
	}

	/// <summary>
	/// Reuses the monster's MonsterAttack if it has one, otherwise adds it, and points it at the
	/// monster. It returns CalculateDamage, bound by name, so the fact can call it directly.
	/// </summary>
	static MonsterAttack.CalculateDamageDelegate Attacker(Monster monster)
	{
		MonsterAttack attack = monster.GetComponent<MonsterAttack>() ?? monster.gameObject.AddComponent<MonsterAttack>();
		TestGame.SetField(attack, "m_monster", monster);
		monster.Attacker = attack;
		return (MonsterAttack.CalculateDamageDelegate)Delegate.CreateDelegate(typeof(MonsterAttack.CalculateDamageDelegate), attack, "CalculateDamage");
	}

	/// <summary>
	/// The expected values fit (attack − armour + gems) × element. Fire against earth with 30
	/// attack, 10 armour and 4 gems gives (30 − 10 + 4) × 1.5 = 36. With 50 armour the result is 6
	/// = 4 × 1.5, so armour above the attack adds nothing.
	/// </summary>
	[Fact]
	public void DamageIsAttackLessArmourPlusGemsTimesElementCritCleaveEvadeAndDoubleStrike()
	{
		StandInServer server = LogIn(5);
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);
		Monster attacker = MakeMonster(fire, 30f, 0f, 1f);
		MonsterAttack.CalculateDamageDelegate damage = Attacker(attacker);
		Monster target = MakeMonster(earth, 10f, 10f, 0f);
		Monster armoured = MakeMonster(earth, 10f, 50f, 0f);

		Assert.Equal(36f, damage(target, 4, false, 1f));
		Assert.Equal(6f, damage(armoured, 4, false, 1f));
		// A critical hit doubles 36 to 72, and a multiplier of 0.5 halves it to 18.
		Assert.Equal(72f, damage(target, 4, true, 1f));
		Assert.Equal(18f, damage(target, 4, false, 0.5f));
		target.CombatBehaviours.Evading = 0.25f;
		// An evasion of 0.25 removes a quarter: 36 × 0.75 = 27. A double strike of 2 then doubles
		// that to 54, with the evasion still in place.
		Assert.Equal(27f, damage(target, 4, false, 1f));
		attacker.CombatBehaviours.DoubleStrike = 2f;
		Assert.Equal(54f, damage(target, 4, false, 1f));

		// Four charged gems, together with a critical chance of 1 that makes CalculateCrit land,
		// give 54 × 2 = 108 as the final damage.
		attacker.Attacker.Charge(4);
		attacker.Attacker.CalculateCrit();
		Assert.True(attacker.Attacker.Critical);
		Assert.Equal(108f, attacker.Attacker.GetFinalAttackDamage(target));
		server.Stop();
	}

	/// <summary>
	/// The monster is inactive when it is added to a side. It is given MonsterSkills, which the
	/// skill behaviours cast on it use.
	/// </summary>
	static Monster Fighter(Battle battle, Player.Type side, Element element)
	{
		Monster monster = MakeMonster(element, 10f, 0f, 0f);
		monster.gameObject.SetActive(false);
		monster.Skills = monster.gameObject.AddComponent<MonsterSkills>();
		TestGame.SetField(monster.Skills, "m_monster", monster);
		battle.AddMonsters(side, new List<Monster> { monster });
		return monster;
	}

	/// <summary>
	/// Gives all six affectors a null first argument and a value of 0, so a skill definition built
	/// here carries only the flags the fact sets.
	/// </summary>
	static Definitions.SkillBehaviourDefinition Behaviour(Definitions.SkillBehaviourDefinition definition)
	{
		definition.MaxHealthAffector = new Affector(null, 0f);
		definition.CurrentHealthAffector = new Affector(null, 0f);
		definition.DamageAffector = new Affector(null, 0f);
		definition.CritAffector = new Affector(null, 0f);
		definition.ArmourAffector = new Affector(null, 0f);
		definition.SkillChargeAffector = new Affector(null, 0f);
		return definition;
	}

	static Battle SkillBattle()
	{
		// Battle is given a context holding an empty DebugBattle. The Battle and its
		// SkillBehaviourNotifier are both added before the object wakes.
		Singleton<BattleContext>.Instance.SetupBattle(new DebugBattle("", new List<Definitions.MonsterDefinition>(), new List<Definitions.MonsterDefinition>()));
		GameObject game = new GameObject("Game");
		game.SetActive(false);
		Battle battle = game.AddComponent<Battle>();
		game.AddComponent<SkillBehaviourNotifier>();
		game.SetActive(true);
		return battle;
	}

	[Fact]
	public void LifeLinkDealsAHitToBothLinkedMonstersUntilRemoved()
	{
		StandInServer server = LogIn(5);
		Battle battle = SkillBattle();
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);
		Monster attacker = Fighter(battle, Player.Type.Human, earth);
		Monster first = Fighter(battle, Player.Type.Opponent, earth);
		Monster guard = Fighter(battle, Player.Type.Opponent, earth);
		new GameObject("pool").AddComponent<ObjectPool>();
		// The two linked monsters each get an overkill component, a card and combat effects.
		// Attack damage on them is then applied through these parts.
		foreach (Monster monster in new[] { first, guard })
		{
			TestGame.SetField(monster, "m_overkill", monster.gameObject.AddComponent<MonsterOverKill>());
			TestGame.SetField(monster.GetComponent<MonsterOverKill>(), "m_monster", monster);
			monster.MonstersCard = new GameObject("card").AddComponent<MonsterCard>();
			monster.Effects = TestGame.Make<MonsterCombatEffects>();
			TestGame.SetField(monster.Effects, "m_monster", monster);
			TestGame.SetField(monster.Effects, "m_attackedEffect", TestGame.Make<MonsterAttackedDamageEffect>());
		}

		// The link is cast by guard on first. It never expires (-1 turns) and can be removed,
		// which the end of the fact relies on.
		Skills.SkillBehaviour link = ScriptableObject.CreateInstance<Skills.SkillBehaviour>().Construct(guard, Behaviour(new Definitions.SkillBehaviourDefinition { LifeLink = true, Reversible = true, Category = SkillBehaviourCategory.Action, LastsForNumberOfTurns = -1 }));
		link.Targets.Add(first);
		Assert.True(link.Activate());
		Assert.True(link.Cast());
		// After the cast, both monsters hold the same LifeLink instance.
		Assert.Same(first.CombatBehaviours.LifeLink, guard.CombatBehaviours.LifeLink);

		// StartCoroutine runs AttackMonster up to its first yield right away, so the damage can be
		// checked on the next line. 30 damage takes both linked monsters from 100 to 70.
		battle.StartCoroutine(battle.AttackMonster(attacker, first, 30f, false, false));
		Assert.Equal(70, (int)first.Health.CurrentHealth);
		Assert.Equal(70, (int)guard.Health.CurrentHealth);

		link.RemoveModifications(true);
		Assert.Null(first.CombatBehaviours.LifeLink);
		// With the link removed, the same 30 hits only first, taking it from 70 to 40, and guard
		// stays at 70.
		battle.StartCoroutine(battle.AttackMonster(attacker, first, 30f, false, false));
		Assert.Equal(40, (int)first.Health.CurrentHealth);
		Assert.Equal(70, (int)guard.Health.CurrentHealth);
		Assert.Empty(Engine.Exceptions);
		server.Stop();
	}

	[Fact]
	public void TauntSilenceAndTrapChangeWhoCanBeAttackedAndWhoAttacks()
	{
		StandInServer server = LogIn(5);
		Battle battle = SkillBattle();
		Element earth = MakeElement(Element.Type.Earth, Element.Type.Water);
		Monster attacker = Fighter(battle, Player.Type.Human, earth);
		Monster first = Fighter(battle, Player.Type.Opponent, earth);
		Monster guard = Fighter(battle, Player.Type.Opponent, earth);

		Skills.SkillBehaviour taunt = ScriptableObject.CreateInstance<Skills.SkillBehaviour>().Construct(guard, Behaviour(new Definitions.SkillBehaviourDefinition { Taunt = true, Reversible = true, Category = SkillBehaviourCategory.Action, LastsForNumberOfTurns = -1 }));
		taunt.Targets.Add(guard);
		// While guard taunts, it is the only monster the human side can attack.
		Assert.True(taunt.Activate());
		Assert.True(taunt.Cast());
		List<Monster> defenders = new List<Monster>();
		battle.GetDefendingMonsters(Player.Type.Human, defenders);
		Assert.Equal(new List<Monster> { guard }, defenders);

		// Finishing an attack on first leaves the taunt in place. Finishing one on guard clears
		// it, and both opponents can be attacked again.
		battle.MonsterAttackFinished(attacker, first, false);
		Assert.True(guard.CombatBehaviours.Taunted);
		battle.MonsterAttackFinished(attacker, guard, false);
		Assert.False(guard.CombatBehaviours.Taunted);
		defenders.Clear();
		battle.GetDefendingMonsters(Player.Type.Human, defenders);
		Assert.Equal(new List<Monster> { first, guard }, defenders);

		Skills.SkillBehaviour silence = ScriptableObject.CreateInstance<Skills.SkillBehaviour>().Construct(first, Behaviour(new Definitions.SkillBehaviourDefinition { Silence = true, Reversible = true, Category = SkillBehaviourCategory.BuffNegative, LastsForNumberOfTurns = -1 }));
		silence.Targets.Add(attacker);
		silence.Activate();
		silence.Cast();
		// Silence is set on the human attacker while the behaviour stands, and removing the
		// behaviour lifts it.
		Assert.True(attacker.CombatBehaviours.Silenced);
		silence.RemoveModifications(true);
		Assert.False(attacker.CombatBehaviours.Silenced);

		Skills.SkillBehaviour trap = ScriptableObject.CreateInstance<Skills.SkillBehaviour>().Construct(attacker, Behaviour(new Definitions.SkillBehaviourDefinition { Trap = true, Reversible = true, Category = SkillBehaviourCategory.BuffNegative, LastsForNumberOfTurns = -1 }));
		trap.Targets.Add(first);
		trap.Activate();
		// A trapped first is left out of the opponent's attackers, so only guard can attack. Once
		// the trap is removed, first returns, and first and guard are listed in that order.
		trap.Cast();
		List<Monster> attackers = new List<Monster>();
		battle.GetAttackingMonsters(Player.Type.Opponent, attackers);
		Assert.Equal(new List<Monster> { guard }, attackers);
		trap.RemoveModifications(true);
		attackers.Clear();
		battle.GetAttackingMonsters(Player.Type.Opponent, attackers);
		Assert.Equal(new List<Monster> { first, guard }, attackers);
		server.Stop();
	}

	[Fact]
	public void OnlyGemsOfTheMonstersElementChargeItsSkillUntilItIsCharged()
	{
		StandInServer server = LogIn(5);
		Element fire = MakeElement(Element.Type.Fire, Element.Type.Earth);
		Element water = MakeElement(Element.Type.Water, Element.Type.Fire);
		Monster monster = MakeMonster(fire, 10f, 0f, 0f);
		// The skill needs 5 charge.
		monster.ActivatedSkills.SelectedSkill = ScriptableObject.CreateInstance<Skills.ActivatedSkill>().Construct(monster, new Definitions.ActivatedSkillDefinition { Behaviour = new List<Definitions.SkillBehaviourDefinition>() }, 5);
		int charged = 0;
		monster.ActivatedSkills.SelectedSkill.SkillCharged += s => charged++;
		Gem[,] grid = new Gem[5, 1];
		List<Gem> match = new List<Gem> { PlaceGem(grid, fire, 0, 0), PlaceGem(grid, water, 1, 0), PlaceGem(grid, fire, 2, 0), PlaceGem(grid, water, 3, 0), PlaceGem(grid, fire, 4, 0) };

		// Three of the five gems are fire, so the fire monster's skill gains 3. A match made only
		// of the two water gems adds nothing.
		monster.ActivatedSkills.Charge(match);
		Assert.Equal(3, monster.ActivatedSkills.SelectedSkill.CurrentCharge);
		Assert.False(monster.ActivatedSkills.SelectedSkill.Charged);
		monster.ActivatedSkills.Charge(new List<Gem> { grid[1, 0], grid[3, 0] });
		Assert.Equal(3, monster.ActivatedSkills.SelectedSkill.CurrentCharge);
		// Matching again would give 3 + 3 = 6, but the charge stops at the full 5. SkillCharged
		// fires only once.
		monster.ActivatedSkills.Charge(match);
		Assert.True(monster.ActivatedSkills.SelectedSkill.Charged);
		Assert.Equal(5, monster.ActivatedSkills.SelectedSkill.CurrentCharge);
		Assert.Equal(1, charged);
		// Discharging 2 takes the charge below full, so the skill is no longer charged.
		monster.ActivatedSkills.SelectedSkill.Discharge(2);
		Assert.False(monster.ActivatedSkills.SelectedSkill.Charged);
		server.Stop();
	}
}
