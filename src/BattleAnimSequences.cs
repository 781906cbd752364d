/*
 * Drives the battle scene's camera moves, monster placement and callouts. OnEnable plugs its
 * coroutines and handlers into delegates and events on the battle, battle flow, human and opponent
 * players, and OnDisable swaps them for no-op delegates. The battle logic therefore decides when
 * each sequence runs and waits on the IEnumerator it gets back. Monsters move through
 * MonsterLocator entries whose TweenTarget state UpdateMonsterPosition switches, and each sequence
 * waits for the longest tween duration it started. The locator lists are first filled from
 * OnBattleStarted and are rebuilt by Update when the screen turns between portrait and landscape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleAnimSequences : SceneSingleton<BattleAnimSequences>
{
	/// <summary>
	/// AdjustCamera fits the height of this renderer's world bounds into the battle camera's
	/// vertical field of view.
	/// </summary>
	[SerializeField]
	private Renderer m_visualBound;

	/// <summary>
	/// Active only around the intro. Its parent also holds the camera origin clone made in Awake.
	/// Its Animator drives the multi-monster intro until it reaches the "End" state.
	/// </summary>
	[SerializeField]
	private Camera m_introCamera;

	[SerializeField]
	private Camera m_battleCamera;

	[SerializeField]
	private GameObject m_pauseButton;

	/// <summary>
	/// Shared skip area. The skip guards show it and attach click listeners, and InjectSkipClick
	/// only fires it while it is active.
	/// </summary>
	[SerializeField]
	private Button m_skipHitArea;

	[SerializeField]
	[Header("1v1 intro")]
	private OneVsOneIntro m_OneVsOneIntro;

	[SerializeField]
	[Header("Callouts")]
	private GameObject m_boostCallout;

	[SerializeField]
	private WaveCountCallout m_waveCountCallout;

	[SerializeField]
	private MatchCountAnimator m_matchCountAnimator;

	[SerializeField]
	private GameObject m_enemyAttackCallout;

	[SerializeField]
	private EnemyAttackCutout m_enemyAttackCutout;

	[SerializeField]
	private SkillCallout m_skillCallout;

	[SerializeField]
	private GameObject m_overKillCalloutPrefab;

	[SerializeField]
	[Header("Final Blow Stuff")]
	private FinalBlowCallout m_finalBlowCalloutPrefab;

	[SerializeField]
	private FinalBlowSlashes m_finalBlowSlashesPrefab;

	[SerializeField]
	private PowerGemEffect m_powerGemTrailPrefab;

	[SerializeField]
	private float m_powerGemTrailDuration = 0.25f;

	[SerializeField]
	[Header("Player Death Stuff")]
	private DefeatedCallout m_playerDeathCalloutPrefab;

	[SerializeField]
	private GameObject m_bloodSpurtPrefab;

	/// <summary>
	/// A prefab is picked by the opponent's index modulo the array length, so the array must not be
	/// empty when target values are shown. With two prefabs, opponent index 3 uses prefab 1.
	/// </summary>
	[SerializeField]
	private EnemyDamageValue[] m_enemyDamageValuePrefab;

	/// <summary>
	/// HumanPlayerPickTargetSeq waits this many seconds after starting its tweens before it spawns
	/// damage values, and it subtracts the same amount from the remaining wait.
	/// </summary>
	[SerializeField]
	[Header("Player attack select target sequence")]
	private float m_enemyDamageValueDelay = 0.18f;

	[SerializeField]
	private DamageTrailEffect m_enemyDamageTrailPrefab;

	[SerializeField]
	[Header("Rest of the stuffs")]
	private MonsterBattlePositions2 m_playerLocatorPositions;

	[SerializeField]
	private MonsterBattlePositions2 m_opponentLocatorPositions;

	/// <summary>
	/// OpponentBattlePosition returns these instead of m_opponentLocatorPositions whenever any
	/// opposing monster is a boss.
	/// </summary>
	[SerializeField]
	private MonsterBattlePositions2 m_bossLocatorPositions;

	[SerializeField]
	private CameraBattlePositions m_cameraPositions;

	[SerializeField]
	private Transform m_playerPositions;

	[SerializeField]
	private Transform m_opponentPositions;

	[SerializeField]
	private BattleFlow m_battleFlow;

	[SerializeField]
	private Battle m_battle;

	[SerializeField]
	private HumanPlayer m_human;

	[SerializeField]
	private Player m_opponent;

	/// <summary>
	/// Clone made in Awake. It is the fallback camera tween and also the reference transform that
	/// every camera tween is measured against.
	/// </summary>
	private AnimTweenTarget m_cameraOriginTween;

	/// <summary>
	/// Built by AttachMonsterPositions with one entry per monster, in the battle list's order, so
	/// index i matches PlayerMonsters[i].
	/// </summary>
	private List<MonsterLocator> m_playerMonsters = new List<MonsterLocator>();

	private List<MonsterLocator> m_opponentMonsters = new List<MonsterLocator>();

	/// <summary>
	/// Damage values shown during target picking. They are kept so HumanPlayerStartAttackSeq can
	/// hide them all and then clear the list.
	/// </summary>
	private List<EnemyDamageValue> m_tempPoolingDamageValues = new List<EnemyDamageValue>();

	/// <summary>
	/// True when the layout was last built for portrait. Update compares it with Portrait to detect
	/// a rotation, and OnMonsterOverKill uses it to choose the overkill locator.
	/// </summary>
	private bool m_orientation;

	/// <summary>
	/// Last screen size Update saw. Both start at zero, so the first unblocked Update on a real
	/// screen sees a change and calls AdjustCamera.
	/// </summary>
	private int m_screenWidth;

	private int m_screenHeight;

	/// <summary>
	/// Last camera state requested. UpdateCameraPosition does nothing and returns 0 when asked for
	/// the same state, so OnBattleStarted resets this to Unset to force a snap.
	/// </summary>
	private CameraTweenTarget m_cameraState;

	private static int s_cutoutAnimEnter = Animator.StringToHash("Enter");

	private static int s_cutoutAnimExit = Animator.StringToHash("Exit");

	/// <summary>
	/// Cloned in Awake from the player positions' cutout locator. Attacker cutouts spawn under it,
	/// and its Enter and Exit triggers animate them.
	/// </summary>
	private Animator m_playerCutoutLocator;

	private GameObject m_playerCutout;

	/// <summary>
	/// Speed-up guard held from the start half of an attack or skill sequence until the matching
	/// end half disposes it. It is also released when skill targeting starts and created again when
	/// targeting finishes.
	/// </summary>
	private SpeedUpSkipGuard m_actionSkipGuard;

	/// <summary>
	/// DoFinalBlowSeq and DoPlayerDeathSeq reset this to false. The implementation coroutine they
	/// start sets it to true when it finishes, and the waiting wrapper polls it.
	/// </summary>
	private bool m_endGameSequenceCompleted;

	/// <summary>
	/// Awake sets this true, and while it is true Update skips all rotation relayout and camera
	/// fitting.
	/// </summary>
	public bool IsBlocked { get; set; }

	public MonsterBattlePositions2 PlayerBattlePosition
	{
		get
		{
			return m_playerLocatorPositions;
		}
	}

	public MonsterBattlePositions2 OpponentBattlePosition
	{
		get
		{
			// Evaluated on every read, so after a wave change it follows the new opponents.
			return BossBattle ? m_bossLocatorPositions : m_opponentLocatorPositions;
		}
	}

	private bool Portrait
	{
		get
		{
			// A square screen counts as landscape.
			return Screen.width < Screen.height;
		}
	}

	private void Awake()
	{
		base.Awake();
		// Parenting with worldPositionStays false keeps the prefab's local offsets relative to the
		// camera rig's parent.
		m_cameraOriginTween = Instantiate(m_cameraPositions.Origin);
		m_cameraOriginTween.transform.SetParent(m_introCamera.transform.parent, false);
		m_playerCutoutLocator = Instantiate(m_playerLocatorPositions.CutoutLocator);
		IsBlocked = true;
	}

	private void OnEnable()
	{
		// Events are added here with += and removed in OnDisable. The sequence hooks are single
		// delegates, so assigning them replaces any handler set before.
		m_battleFlow.PlayerPickPhase += OnPickPhase;
		m_battleFlow.MonsterPicked += OnMonsterPicked;
		m_battle.BattleStarting += OnBattleStarted;
		m_battle.PlayIntroAnimSeq = PlayIntroAnimSeq;
		m_battle.BattleWaveEndSeq = BattleWaveEndSeq;
		m_battle.BattleWaveStartSeq = BattleWaveStartSeq;
		m_battle.DoFinalBlowSeq = DoFinalBlowSeq;
		m_battle.DoPlayerDeathSeq = DoPlayerDeathSeq;
		m_battle.OnMonsterOverKill += OnMonsterOverKill;
		m_human.BoardTurnUsed += OnBoardTurnUsed;
		m_human.PlayBoardPhaseEndAnimSeq = HumanPlayerBoardPhaseEndSeq;
		m_human.PlayAttackPickTargetAnimSeq = HumanPlayerPickTargetTrigger;
		m_human.StartAttackAnimSeq = HumanPlayerStartAttackSeq;
		m_human.EndAttackAnimSeq = HumanPlayerEndAttackSeq;
		m_human.SkillTargettingStarted = OnSkillTargettingStartedTrigger;
		m_human.SkillTargettingFinished = OnSkillTargettingFinished;
		m_human.StartSkillAnimSeq = StartSkillAnimSeq;
		m_human.EndSkillAnimSeq = EndSkillAnimSeq;
		m_human.CancelTargetingAnimation = EndCancellableSequence;
		m_opponent.StartAttackAnimSeq = EnemyPlayerStartAttackSeq;
		m_opponent.EndAttackAnimSeq = EnemyPlayerEndAttackSeq;
		m_opponent.StartSkillAnimSeq = StartSkillAnimSeq;
		m_opponent.EndSkillAnimSeq = EndSkillAnimSeq;
	}

	private void OnDisable()
	{
		// The (bool) casts use Unity's destroyed-object test, because these components may already
		// be destroyed during teardown. Hooks are replaced by lambdas that return null, so none of
		// them keeps pointing at this object.
		if ((bool)m_battle)
		{
			m_battle.BattleStarting -= OnBattleStarted;
			m_battle.PlayIntroAnimSeq = () => null;
			m_battle.BattleWaveEndSeq = () => null;
			m_battle.BattleWaveStartSeq = () => null;
			m_battle.DoFinalBlowSeq = (_, __) => null;
			m_battle.DoPlayerDeathSeq = (_, __) => null;
			m_battle.OnMonsterOverKill -= OnMonsterOverKill;
		}
		if ((bool)m_battleFlow)
		{
			m_battleFlow.PlayerPickPhase -= OnPickPhase;
			m_battleFlow.MonsterPicked -= OnMonsterPicked;
		}
		if ((bool)m_human)
		{
			m_human.BoardTurnUsed -= OnBoardTurnUsed;
			m_human.PlayBoardPhaseEndAnimSeq = () => null;
			m_human.PlayAttackPickTargetAnimSeq = delegate
			{
			};
			m_human.StartAttackAnimSeq = _ => null;
			m_human.EndAttackAnimSeq = _ => null;
			m_human.SkillTargettingStarted = delegate
			{
			};
			m_human.SkillTargettingFinished = _ => null;
			m_human.StartSkillAnimSeq = (_, __, ___) => null;
			m_human.EndSkillAnimSeq = _ => null;
			m_human.CancelTargetingAnimation = delegate
			{
			};
		}
		if ((bool)m_opponent)
		{
			m_opponent.StartAttackAnimSeq = _ => null;
			m_opponent.EndAttackAnimSeq = _ => null;
			m_opponent.StartSkillAnimSeq = (_, __, ___) => null;
			m_opponent.EndSkillAnimSeq = _ => null;
		}
	}

	/// <summary>
	/// Simulates a tap on the skip area. If the area is hidden it does nothing and returns false;
	/// otherwise it runs every current click listener and returns true.
	/// </summary>
	public bool InjectSkipClick()
	{
		if (!m_skipHitArea.gameObject.activeSelf)
		{
			return false;
		}
		m_skipHitArea.onClick.Invoke();
		return true;
	}

	private void Update()
	{
		if (IsBlocked)
		{
			return;
		}
		// On rotation, copies of the old lists keep each monster's previous state. The lists are
		// then rebuilt for the new layout, and LayoutMonsters puts each monster back into its old
		// state at the new positions.
		bool portrait = Portrait;
		if (m_orientation != portrait)
		{
			m_orientation = portrait;
			List<MonsterLocator> previousLocators = new List<MonsterLocator>(m_playerMonsters);
			AttachMonsterPositions(Player.Type.Human, m_playerLocatorPositions, m_playerPositions);
			LayoutMonsters(previousLocators, m_playerMonsters);
			previousLocators = new List<MonsterLocator>(m_opponentMonsters);
			AttachMonsterPositions(Player.Type.Opponent, OpponentBattlePosition, m_opponentPositions);
			LayoutMonsters(previousLocators, m_opponentMonsters);
			AdjustCamera();
		}
		// Any size change refits the camera distance, including one that also flipped orientation.
		// Storing the new size makes this run once per change.
		if (m_screenWidth != Screen.width || m_screenHeight != Screen.height)
		{
			AdjustCamera();
			m_screenWidth = Screen.width;
			m_screenHeight = Screen.height;
		}
	}

	/// <summary>
	/// Places the rig so the bound's full height fills the vertical field of view: distance =
	/// (height / 2) / tan(fov / 2). A bound 10 units tall with a 60 degree FOV gives 5 / tan(30°) ≈
	/// 8.66, so the rig sits at z = -8.66, level with the bound's center in y. The rig is the
	/// battle camera's grandparent, which leaves the parent free for camera tweens.
	/// </summary>
	private void AdjustCamera()
	{
		MM.Log.DebugYellow("AdjustCamera");
		Bounds bounds = m_visualBound.bounds;
		float distance = bounds.size.y * 0.5f / Mathf.Tan(m_battleCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		Transform cameraRig = m_battleCamera.transform.parent.parent;
		cameraRig.localPosition = new Vector3(cameraRig.localPosition.x, bounds.center.y, -distance);
	}

	/// <summary>
	/// Expects both lists in the same monster order, with locators at least as long as
	/// previousLocators. AttachMonsterPositions meets this when it rebuilds from an unchanged
	/// battle list. Each monster is told about the orientation change before its state is restored.
	/// </summary>
	private void LayoutMonsters(List<MonsterLocator> previousLocators, List<MonsterLocator> locators)
	{
		for (int i = 0; i < previousLocators.Count; i++)
		{
			MonsterLocator locator = locators[i];
			MonsterLocator previousLocator = previousLocators[i];
			previousLocator.Monster.OrientationChanged();
			// Snap rather than tween, so a rotation never shows monsters gliding across the
			// screen. The rebuilt locators start off screen, so only a monster that was off screen
			// is skipped as unchanged.
			UpdateMonsterPosition(locator, previousLocator.ActiveState, true);
		}
	}

	/// <summary>
	/// Rebuilds one side's locator list from the battle's current monster list. The layout for n
	/// monsters is entry n - 1 of the portrait or landscape table, so 3 monsters use entry 2, whose
	/// Slots give one slot per monster index; the side needs at least one monster. Each monster is
	/// reparented to the side's root at its local origin. It is then snapped off screen, and
	/// because it starts from Unset the snap always applies.
	/// </summary>
	private void AttachMonsterPositions(Player.Type player, MonsterBattlePositions2 battlePositions, Transform locator)
	{
		List<Monster> monsters = ((player == Player.Type.Human) ? m_battle.PlayerMonsters : m_battle.OpponentMonsters);
		List<MonsterLocator> locators = ((player == Player.Type.Human) ? m_playerMonsters : m_opponentMonsters);
		int count = monsters.Count;
		List<AnimTweenTarget> positions;
		MonsterBattlePositions2.ActionPositions actionsPositions;
		if (Portrait)
		{
			positions = battlePositions.PortraitPositions[count - 1].Slots;
			actionsPositions = battlePositions.PortraitActionPositions;
		}
		else
		{
			positions = battlePositions.LandscapePositions[count - 1].Slots;
			actionsPositions = battlePositions.LandscapeActionPositions;
		}
		// Clearing drops the old locators and their states. Callers that need the previous states
		// copy the list first, as Update does.
		locators.Clear();
		for (int i = 0; i < count; i++)
		{
			Monster monster = monsters[i];
			monster.transform.SetParent(locator, false);
			monster.transform.localPosition = Vector3.zero;
			MonsterLocator monsterLocator = new MonsterLocator
			{
				Monster = monster,
				SlotLocator = positions[i],
				ActionPositions = actionsPositions,
				ActiveState = TweenTarget.Unset
			};
			UpdateMonsterPosition(monsterLocator, TweenTarget.OffScreen, true);
			locators.Add(monsterLocator);
		}
	}

	/// <summary>
	/// Moves a monster to the tween for a state and returns that tween's duration, so callers can
	/// wait on the longest. If the monster is already in that state it does nothing and returns 0.
	/// Each action state uses its ActionPositions entry when one is set; Slot, Unset and any
	/// missing entry fall back to the slot tween. A snap jumps to the tween's end but still returns
	/// the full duration. Otherwise a coroutine on this object plays the tween, and
	/// EndCancellableSequence's StopAllCoroutines also halts it.
	/// </summary>
	private float UpdateMonsterPosition(MonsterLocator locator, TweenTarget state, bool snapToPosition)
	{
		if (locator.ActiveState == state)
		{
			return 0f;
		}
		// The state is recorded before the move, so a tween that is cut short still leaves the
		// locator reporting the new state.
		locator.ActiveState = state;
		AnimTweenTarget animTweenTarget = locator.SlotLocator;
		if (state == TweenTarget.Selected && locator.ActionPositions.Selected != null)
		{
			animTweenTarget = locator.ActionPositions.Selected;
		}
		else if (state == TweenTarget.Active && locator.ActionPositions.Active != null)
		{
			animTweenTarget = locator.ActionPositions.Active;
		}
		else if (state == TweenTarget.Holding && locator.ActionPositions.Holding != null)
		{
			animTweenTarget = locator.ActionPositions.Holding;
		}
		else if (state == TweenTarget.Attack && locator.ActionPositions.Attack != null)
		{
			animTweenTarget = locator.ActionPositions.Attack;
		}
		else if (state == TweenTarget.Skill && locator.ActionPositions.Skill != null)
		{
			animTweenTarget = locator.ActionPositions.Skill;
		}
		else if (state == TweenTarget.SelectTarget && locator.ActionPositions.SelectTarget != null)
		{
			animTweenTarget = locator.ActionPositions.SelectTarget;
		}
		else if (state == TweenTarget.AttackTarget && locator.ActionPositions.AttackTarget != null)
		{
			animTweenTarget = locator.ActionPositions.AttackTarget;
		}
		else if (state == TweenTarget.FinalBlowStart && locator.ActionPositions.FinalBlowStart != null)
		{
			animTweenTarget = locator.ActionPositions.FinalBlowStart;
		}
		else if (state == TweenTarget.FinalBlowEnd && locator.ActionPositions.FinalBlowEnd != null)
		{
			animTweenTarget = locator.ActionPositions.FinalBlowEnd;
		}
		else if (state == TweenTarget.PickMonster && locator.ActionPositions.PickMonster != null)
		{
			animTweenTarget = locator.ActionPositions.PickMonster;
		}
		else if (state == TweenTarget.OffScreen && locator.ActionPositions.OffScreen != null)
		{
			animTweenTarget = locator.ActionPositions.OffScreen;
		}
		if (snapToPosition)
		{
			animTweenTarget.SetTransformToEnd(locator.Monster.transform, locator.SlotLocator.transform);
			return animTweenTarget.Duration;
		}
		StartCoroutine(animTweenTarget.DoTween(locator.Monster.transform, locator.SlotLocator.transform));
		return animTweenTarget.Duration;
	}

	/// <summary>
	/// Works like UpdateMonsterPosition for the camera. It picks the tween for the state and moves
	/// the battle camera's parent relative to the origin clone. Origin, and any state whose tween
	/// is not set, uses the origin clone itself. It returns 0 when the state is unchanged.
	/// </summary>
	private float UpdateCameraPosition(CameraTweenTarget state, bool snapToPosition)
	{
		if (m_cameraState == state)
		{
			return 0f;
		}
		m_cameraState = state;
		AnimTweenTarget animTweenTarget = m_cameraOriginTween;
		if (state == CameraTweenTarget.AttackPick && m_cameraPositions.AttackPick != null)
		{
			animTweenTarget = m_cameraPositions.AttackPick;
		}
		else if (state == CameraTweenTarget.AttackZoom && m_cameraPositions.AttackZoom != null)
		{
			animTweenTarget = m_cameraPositions.AttackZoom;
		}
		else if (state == CameraTweenTarget.FinalBlowStart && m_cameraPositions.FinalBlowStart != null)
		{
			animTweenTarget = m_cameraPositions.FinalBlowStart;
		}
		else if (state == CameraTweenTarget.FinalBlowZoom && m_cameraPositions.FinalBlowZoom != null)
		{
			animTweenTarget = m_cameraPositions.FinalBlowZoom;
		}
		else if (state == CameraTweenTarget.EnemyAttack && m_cameraPositions.EnemyAttack != null)
		{
			animTweenTarget = m_cameraPositions.EnemyAttack;
		}
		if (snapToPosition)
		{
			animTweenTarget.SetTransformToEnd(m_battleCamera.transform.parent, m_cameraOriginTween.transform);
			return animTweenTarget.Duration;
		}
		StartCoroutine(animTweenTarget.DoTween(m_battleCamera.transform.parent, m_cameraOriginTween.transform));
		return animTweenTarget.Duration;
	}

	/// <summary>
	/// True when at least one opponent monster's definition is marked as a boss. The list is
	/// scanned on every read.
	/// </summary>
	private bool BossBattle
	{
		get
		{
			for (int i = 0; i < m_battle.OpponentMonsters.Count; i++)
			{
				if (m_battle.OpponentMonsters[i].Definition.BossMonster)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Prepares the first frame: builds both locator lists off screen, records the orientation,
	/// snaps the camera to origin after resetting its state, and fits the camera. The intro camera
	/// is switched on with its Animator disabled, so the intro waits until PlayIntroAnimSeq enables
	/// it. Opponents stay hidden until they tween in.
	/// </summary>
	private void OnBattleStarted(Battle battle)
	{
		AttachMonsterPositions(Player.Type.Human, m_playerLocatorPositions, m_playerPositions);
		AttachMonsterPositions(Player.Type.Opponent, OpponentBattlePosition, m_opponentPositions);
		m_orientation = Portrait;
		m_cameraState = CameraTweenTarget.Unset;
		UpdateCameraPosition(CameraTweenTarget.Origin, true);
		AdjustCamera();
		m_battleCamera.gameObject.SetActive(false);
		m_introCamera.gameObject.SetActive(true);
		m_introCamera.GetComponent<Animator>().enabled = false;
		for (int i = 0; i < m_opponentMonsters.Count; i++)
		{
			m_opponentMonsters[i].Monster.gameObject.SetActive(false);
		}
	}

	private IEnumerator PlayIntroAnimSeq()
	{
		// A one-on-one battle uses a dedicated intro object instead of the intro camera's
		// animation. Every other battle plays the camera animation and tweens both teams in.
		if (m_battle.PlayerMonsters.Count == 1 && m_battle.OpponentMonsters.Count == 1)
		{
			m_introCamera.gameObject.SetActive(false);
			m_battleCamera.gameObject.SetActive(true);
			yield return SceneSingleton<BoardBacking>.Instance.ShowIntro();
			for (int i = 0; i < m_playerMonsters.Count; i++)
			{
				MonsterLocator locator = m_playerMonsters[i];
				// Both teams snap to their slots without tweening, and player monsters are also
				// deactivated.
				UpdateMonsterPosition(locator, TweenTarget.Slot, true);
				locator.Monster.gameObject.SetActive(false);
			}
			for (int j = 0; j < m_opponentMonsters.Count; j++)
			{
				MonsterLocator locator = m_opponentMonsters[j];
				UpdateMonsterPosition(locator, TweenTarget.Slot, true);
			}
			OneVsOneIntro oneVsOne = Instantiate(m_OneVsOneIntro);
			// Init is awaited before the battle camera is turned off, so the view switches only
			// once the intro object is ready. The instance is destroyed after its sequence ends.
			yield return oneVsOne.Init(m_battle.PlayerMonsters[0], m_battle.OpponentMonsters[0]);
			m_battleCamera.gameObject.SetActive(false);
			yield return oneVsOne.DoAnimSequence();
			m_battleCamera.gameObject.SetActive(true);
			UnityEngine.Object.Destroy(oneVsOne.gameObject);
		}
		else
		{
			// The wait below polls layer 0 every frame until the Animator's current state is the
			// one named "End".
			Animator introAnimator = m_introCamera.GetComponent<Animator>();
			int introAnimatorEndState = Animator.StringToHash("End");
			introAnimator.enabled = true;
			// This speed-up guard covers the whole multi-monster intro, including the nested boost
			// callout.
			using (new SpeedUpSkipGuard(m_skipHitArea))
			{
				yield return new WaitWhile(() => introAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != introAnimatorEndState);
				m_battleCamera.gameObject.SetActive(true);
				m_introCamera.gameObject.SetActive(false);
				float waitTime = 0f;
				for (int i = 0; i < m_playerMonsters.Count; i++)
				{
					MonsterLocator locator = m_playerMonsters[i];
					// All tweens run in parallel, so waitTime ends as the longest one: tweens of
					// 0.4 and 0.6 seconds give a 0.6 second wait.
					waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
				}
				yield return new WaitForSeconds(waitTime);
				bool boosted = false;
				for (int k = 0; k < m_playerMonsters.Count; k++)
				{
					MonsterLocator locator = m_playerMonsters[k];
					// A monster counts as boosted when it has any passive boost or raid skill. The
					// callout is shown once for all boosted monsters.
					if (locator.Monster.Definition.PassiveBoostSkillDefinitions.Count > 0 || locator.Monster.Definition.PassiveRaidSkillDefinitions.Count > 0)
					{
						locator.Monster.MonstersCard.Boosted();
						boosted = true;
					}
				}
				if (boosted)
				{
					// A second guard, given 2f, wraps only the one-second callout.
					using (new SpeedUpSkipGuard(m_skipHitArea, 2f))
					{
						m_boostCallout.SetActive(boosted);
						yield return new WaitForSeconds(1f);
					}
				}
				waitTime = 0f;
				for (int j = 0; j < m_opponentMonsters.Count; j++)
				{
					MonsterLocator locator = m_opponentMonsters[j];
					// Opponents hidden in OnBattleStarted are activated just before they tween in
					// from off screen.
					locator.Monster.gameObject.SetActive(true);
					waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
				}
				yield return new WaitForSeconds(waitTime);
				yield return SceneSingleton<BoardBacking>.Instance.ShowIntro();
				yield return m_waveCountCallout.Show();
				yield return new WaitForSeconds(1f);
			}
		}
	}

	/// <summary>
	/// Tweens every current opponent off screen together and waits for the longest tween.
	/// </summary>
	private IEnumerator BattleWaveEndSeq()
	{
		float waitTime = 0f;
		for (int i = 0; i < m_opponentMonsters.Count; i++)
		{
			MonsterLocator locator = m_opponentMonsters[i];
			waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.OffScreen, false));
		}
		yield return new WaitForSeconds(waitTime);
	}

	private IEnumerator BattleWaveStartSeq()
	{
		// Rebuilds the opponent locators for the new wave first. That snaps them off screen and
		// re-reads OpponentBattlePosition for bosses. The wave count is then shown before the
		// opponents tween in.
		AttachMonsterPositions(Player.Type.Opponent, OpponentBattlePosition, m_opponentPositions);
		yield return m_waveCountCallout.Show();
		float waitTime = 0f;
		for (int i = 0; i < m_opponentMonsters.Count; i++)
		{
			MonsterLocator locator = m_opponentMonsters[i];
			waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
		}
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Runs the implementation as a separate coroutine so it can be abandoned. The wrapper waits
	/// until the implementation sets m_endGameSequenceCompleted or three quick taps mark the
	/// sequence skipped, then stops it. Leaving the using block disposes the guard, which hides the
	/// skip area and removes its listeners.
	/// </summary>
	private IEnumerator DoFinalBlowSeq(Monster target, int damage)
	{
		bool skipped = false;
		m_endGameSequenceCompleted = false;
		using (new MultiTapSkipGuard(m_skipHitArea, 3, delegate
		{
			skipped = true;
		}))
		{
			Coroutine routine = StartCoroutine(DoFinalBlowSeqImpl(target, damage));
			yield return new WaitUntil(() => m_endGameSequenceCompleted || skipped);
			StopCoroutine(routine);
		}
	}

	/// <summary>
	/// Same finish-or-skip wrapper as DoFinalBlowSeq, placed around the player death sequence.
	/// </summary>
	private IEnumerator DoPlayerDeathSeq(Monster target, int damage)
	{
		bool skipped = false;
		m_endGameSequenceCompleted = false;
		using (new MultiTapSkipGuard(m_skipHitArea, 3, delegate
		{
			skipped = true;
		}))
		{
			Coroutine routine = StartCoroutine(DoPlayerDeathSeqImpl(target, damage));
			yield return new WaitUntil(() => m_endGameSequenceCompleted || skipped);
			StopCoroutine(routine);
		}
	}

	/// <summary>
	/// Timed defeat effect. Rumbles grow over 0.8 seconds, then the card is forced dead and the
	/// blood spurt is shown. One second later the monster tweens back to its slot before the defeat
	/// callout plays.
	/// </summary>
	private IEnumerator DoPlayerDeathSeqImpl(Monster target, int damage)
	{
		m_pauseButton.SetActive(false);
		// Both pooled objects are spawned inactive up front, and the spurt is activated at the
		// strong rumble.
		GameObject bloodSpurt = SceneSingleton<ObjectPool>.Instance.Spawn(m_bloodSpurtPrefab, target.transform, false);
		DefeatedCallout playerDeathCallout = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_playerDeathCalloutPrefab, null, false);
		m_enemyAttackCutout.Hide();
		MonsterRumbler rumbler = target.GetComponent<MonsterRumbler>();
		rumbler.DoWeakRumble();
		yield return new WaitForSeconds(0.5f);
		rumbler.DoNormalRumble();
		yield return new WaitForSeconds(0.3f);
		rumbler.DoStrongRumble(0.3f);
		target.MonstersCard.ForceDeadState();
		bloodSpurt.SetActive(true);
		yield return new WaitForSeconds(1f);
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator monsterLocator = m_playerMonsters[i];
			if (monsterLocator.Monster == target)
			{
				UpdateMonsterPosition(monsterLocator, TweenTarget.Slot, false);
				break;
			}
		}
		yield return playerDeathCallout.Show();
		// Setting the flag lets the waiting wrapper finish. On a skip this line is never reached,
		// and the wrapper stops the coroutine instead.
		m_endGameSequenceCompleted = true;
	}

	/// <summary>
	/// The callout spawns on the defending side: a human attacker puts it at the opponent's
	/// overkill locator, and any other attacker at the player's. m_orientation chooses between
	/// portrait and landscape action positions.
	/// </summary>
	private void OnMonsterOverKill(Player.Type attackingPlayer)
	{
		MonsterBattlePositions2 battlePositions = ((attackingPlayer == Player.Type.Human) ? OpponentBattlePosition : m_playerLocatorPositions);
		Transform overkillLocator = (m_orientation ? battlePositions.PortraitActionPositions.OverkillLocator : battlePositions.LandscapeActionPositions.OverkillLocator);
		SceneSingleton<ObjectPool>.Instance.Spawn(m_overKillCalloutPrefab, overkillLocator.position, overkillLocator.rotation, true);
	}

	/// <summary>
	/// Reacts only to the human player's pick phase. It shows attack damage on each of that
	/// player's cards. Monsters the battle reports as able to attack also get the arrow and tween
	/// to SelectTarget.
	/// </summary>
	private void OnPickPhase(Player player)
	{
		if (player.PlayerType == Player.Type.Opponent)
		{
			return;
		}
		List<MonsterLocator> locators = player.PlayerType == Player.Type.Human ? m_playerMonsters : m_opponentMonsters;
		List<Monster> attackers = new List<Monster>(locators.Count);
		m_battle.GetAttackingMonsters(player.PlayerType, attackers);
		for (int i = 0; i < locators.Count; i++)
		{
			MonsterLocator monsterLocator = locators[i];
			monsterLocator.Monster.MonstersCard.ToggleAttackDamage(true);
			if (attackers.Contains(monsterLocator.Monster))
			{
				monsterLocator.Monster.MonstersCard.ToggleArrow(true);
				UpdateMonsterPosition(monsterLocator, TweenTarget.SelectTarget, false);
			}
		}
	}

	/// <summary>
	/// Ends the pick visuals: it hides damage and arrows on every card, moves the picked monster to
	/// Selected and sends all the others back to Slot.
	/// </summary>
	private void OnMonsterPicked(Player player)
	{
		if (player.PlayerType == Player.Type.Opponent)
		{
			return;
		}
		List<MonsterLocator> locators = player.PlayerType == Player.Type.Human ? m_playerMonsters : m_opponentMonsters;
		Monster monster = player.PlayerType == Player.Type.Human ? m_battle.PlayerMonster : m_battle.OpponentMonster;
		for (int i = 0; i < locators.Count; i++)
		{
			MonsterLocator monsterLocator = locators[i];
			monsterLocator.Monster.MonstersCard.ToggleAttackDamage(false);
			TweenTarget state = ((monsterLocator.Monster == monster) ? TweenTarget.Selected : TweenTarget.Slot);
			UpdateMonsterPosition(monsterLocator, state, false);
			monsterLocator.Monster.MonstersCard.ToggleArrow(false);
		}
	}

	/// <summary>
	/// Shows the human's remaining turns only when the turn counter is enabled.
	/// </summary>
	private void OnBoardTurnUsed()
	{
		if (NUF.TurnCounterEnabled())
		{
			m_matchCountAnimator.ShowMatchCount(m_human.RemainingTurnCount);
		}
	}

	/// <summary>
	/// Moves only the battle's current player monster to its Active position and waits for that
	/// tween. The wait is 0 if that monster is not in the list or is already Active.
	/// </summary>
	private IEnumerator HumanPlayerBoardPhaseEndSeq()
	{
		float waitTime = 0f;
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			if (locator.Monster == m_battle.PlayerMonster)
			{
				waitTime = UpdateMonsterPosition(locator, TweenTarget.Active, false);
				break;
			}
		}
		MM.Log.DebugYellow("HumanPlayerBoardPhaseEndSeq!");
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// EndCancellableSequence stops every coroutine on this object, not only the one started here.
	/// That includes running tweens and the skip wrappers' waits.
	/// </summary>
	private void StartCancellableSequence(IEnumerator sequence)
	{
		StartCoroutine(sequence);
	}

	private void EndCancellableSequence()
	{
		StopAllCoroutines();
	}

	private void HumanPlayerPickTargetTrigger()
	{
		StartCancellableSequence(HumanPlayerPickTargetSeq());
	}

	/// <summary>
	/// Swings the camera to the pick view, moves the attacker to Attack and its teammates to
	/// Holding, and raises each target the battle offers to SelectTarget. After the fixed delay,
	/// each living target gets a damage trail and a damage value. Each value's display time is the
	/// remaining tween wait plus the trail's duration.
	/// </summary>
	private IEnumerator HumanPlayerPickTargetSeq()
	{
		MM.Log.DebugYellow("HumanPlayerPickTargetSeq!");
		List<Monster> options = new List<Monster>();
		float waitTime = 0f;
		waitTime = Mathf.Max(waitTime, UpdateCameraPosition(CameraTweenTarget.AttackPick, false));
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, (locator.Monster != m_battle.PlayerMonster) ? TweenTarget.Holding : TweenTarget.Attack, false));
		}
		m_battle.GetDefendingMonsters(Player.Type.Human, options);
		for (int j = 0; j < m_opponentMonsters.Count; j++)
		{
			MonsterLocator locator = m_opponentMonsters[j];
			if (options.Contains(locator.Monster))
			{
				locator.Monster.MonstersCard.HighlightOn();
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.SelectTarget, false));
			}
		}
		// The delay is taken out of the total wait and clamped at 0. Tweens of 0.5 s with the 0.18
		// s delay leave 0.32 s to wait after the values spawn, while tweens of 0.1 s leave 0.
		waitTime -= m_enemyDamageValueDelay;
		yield return new WaitForSeconds(m_enemyDamageValueDelay);
		if (waitTime < 0f)
		{
			waitTime = 0f;
		}
		int baseAttackValue = (int)m_battle.PlayerMonster.Attacker.AttackPower;
		Transform from = m_battle.PlayerMonster.Populator.DamageNumberLocator;
		Element.Type elementType = m_battle.PlayerMonster.Element.Identifier;
		for (int k = 0; k < m_opponentMonsters.Count; k++)
		{
			MonsterLocator locator = m_opponentMonsters[k];
			if (options.Contains(locator.Monster) && locator.Monster.Health.Alive)
			{
				Transform target = locator.Monster.Populator.DamageValueLocator;
				DamageTrailEffect damageTrail = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_enemyDamageTrailPrefab, null, false);
				damageTrail.Show(from, target);
				// k is the opponent's index in the full locator list, so the prefab choice depends
				// on that position and not on how many targets there are.
				EnemyDamageValue damageValue = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_enemyDamageValuePrefab[k % m_enemyDamageValuePrefab.Length], target, false);
				int finalAttackValue = (int)m_battle.PlayerMonster.Attacker.GetFinalAttackDamage(locator.Monster);
				float elementMultiplier = m_battle.PlayerMonster.Element.Multiplier(locator.Monster.Element);
				damageValue.Show(baseAttackValue, finalAttackValue, waitTime + damageTrail.Duration, elementType, elementMultiplier);
				m_tempPoolingDamageValues.Add(damageValue);
			}
		}
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Hides the pick-phase damage values, zooms the camera, returns the attacker to its slot,
	/// moves the chosen target to AttackTarget and turns off the other options' highlight. If the
	/// attacking monster has a player cutout, that cutout is spawned.
	/// </summary>
	private IEnumerator HumanPlayerStartAttackSeq(Monster target)
	{
		float waitTime = 0f;
		for (int i = 0; i < m_tempPoolingDamageValues.Count; i++)
		{
			m_tempPoolingDamageValues[i].Hide(true);
		}
		m_tempPoolingDamageValues.Clear();
		waitTime = Mathf.Max(waitTime, UpdateCameraPosition(CameraTweenTarget.AttackZoom, false));
		for (int k = 0; k < m_playerMonsters.Count; k++)
		{
			MonsterLocator locator = m_playerMonsters[k];
			if (locator.Monster == m_battle.PlayerMonster)
			{
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
				break;
			}
		}
		target.MonstersCard.HideBloodVignette();
		target.MonstersCard.Pulse();
		List<Monster> options = new List<Monster>();
		m_battle.GetDefendingMonsters(Player.Type.Human, options);
		for (int j = 0; j < m_opponentMonsters.Count; j++)
		{
			MonsterLocator locator = m_opponentMonsters[j];
			if (options.Contains(locator.Monster))
			{
				bool isTarget = locator.Monster == target;
				if (!isTarget)
				{
					locator.Monster.MonstersCard.HighlightOff();
				}
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, isTarget ? TweenTarget.AttackTarget : TweenTarget.Slot, false));
			}
		}
		if ((bool)m_battle.PlayerMonster.Graphics.PlayerCutout)
		{
			m_playerCutout = SceneSingleton<ObjectPool>.Instance.Spawn(m_battle.PlayerMonster.Graphics.PlayerCutout, m_playerCutoutLocator.transform, true);
			m_playerCutoutLocator.SetTrigger(s_cutoutAnimEnter);
		}
		MM.Log.DebugYellow("HumanPlayerStartAttackSeq!");
		// This guard outlives the coroutine; HumanPlayerEndAttackSeq disposes it.
		m_actionSkipGuard = new SpeedUpSkipGuard(m_skipHitArea);
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Returns the camera and every player monster to rest and the target to its slot, and triggers
	/// the cutout's exit. After the wait it despawns the cutout and disposes the guard left by the
	/// start sequence.
	/// </summary>
	private IEnumerator HumanPlayerEndAttackSeq(Monster target)
	{
		float waitTime = 0f;
		waitTime = Mathf.Max(waitTime, UpdateCameraPosition(CameraTweenTarget.Origin, false));
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
		}
		for (int j = 0; j < m_opponentMonsters.Count; j++)
		{
			MonsterLocator locator = m_opponentMonsters[j];
			if (locator.Monster == target)
			{
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
				break;
			}
		}
		m_playerCutoutLocator.SetTrigger(s_cutoutAnimExit);
		MM.Log.DebugYellow("HumanPlayerEndAttackSeq!");
		yield return new WaitForSeconds(waitTime);
		if (m_playerCutout != null)
		{
			SceneSingleton<ObjectPool>.Instance.Despawn(m_playerCutout);
			m_playerCutout = null;
		}
		m_actionSkipGuard.Dispose();
		m_actionSkipGuard = null;
	}

	/// <summary>
	/// Shows the enemy attack callout for a fixed second, then shows the cutout of the battle's
	/// opponent monster. After that it marks the targeted player monster and moves it to
	/// AttackTarget. EnemyPlayerEndAttackSeq disposes the guard created here.
	/// </summary>
	private IEnumerator EnemyPlayerStartAttackSeq(Monster target)
	{
		m_actionSkipGuard = new SpeedUpSkipGuard(m_skipHitArea);
		m_enemyAttackCallout.SetActive(true);
		yield return new WaitForSeconds(1f);
		float waitTime = 0f;
		m_enemyAttackCutout.Show(m_battle.OpponentMonster);
		target.MonstersCard.HideBloodVignette();
		target.MonstersCard.HighlightOn();
		target.MonstersCard.Pulse();
		target.MonstersCard.Flash();
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			if (locator.Monster == target)
			{
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.AttackTarget, false));
				break;
			}
		}
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Hides the cutout and returns the target to its slot. Only after the wait does it dispose the
	/// guard from the start sequence.
	/// </summary>
	private IEnumerator EnemyPlayerEndAttackSeq(Monster target)
	{
		float waitTime = 0f;
		m_enemyAttackCutout.Hide();
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			if (locator.Monster == target)
			{
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
				break;
			}
		}
		yield return new WaitForSeconds(waitTime);
		m_actionSkipGuard.Dispose();
		m_actionSkipGuard = null;
	}

	private void OnSkillTargettingStartedTrigger(List<Monster> targets)
	{
		StartCancellableSequence(OnSkillTargettingStarted(targets));
	}

	/// <summary>
	/// Expects a guard to be held, as StartSkillAnimSeq leaves one, and disposes it before
	/// highlighting. Targets on either side get the arrow, the highlight and the PickMonster
	/// position.
	/// </summary>
	private IEnumerator OnSkillTargettingStarted(List<Monster> targets)
	{
		float waitTime = 0f;
		m_actionSkipGuard.Dispose();
		m_actionSkipGuard = null;
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			if (targets.Contains(locator.Monster))
			{
				locator.Monster.MonstersCard.ToggleArrow(true);
				locator.Monster.MonstersCard.HighlightOn();
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.PickMonster, false));
			}
		}
		for (int j = 0; j < m_opponentMonsters.Count; j++)
		{
			MonsterLocator locator = m_opponentMonsters[j];
			if (targets.Contains(locator.Monster))
			{
				locator.Monster.MonstersCard.ToggleArrow(true);
				locator.Monster.MonstersCard.HighlightOn();
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.PickMonster, false));
			}
		}
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Reverses OnSkillTargettingStarted: the battle's current player monster returns to Active and
	/// the other targets return to Slot. A fresh guard is created for the rest of the skill, and
	/// EndSkillAnimSeq disposes it.
	/// </summary>
	private IEnumerator OnSkillTargettingFinished(List<Monster> targets)
	{
		float waitTime = 0f;
		for (int i = 0; i < m_playerMonsters.Count; i++)
		{
			MonsterLocator locator = m_playerMonsters[i];
			if (targets.Contains(locator.Monster))
			{
				locator.Monster.MonstersCard.ToggleArrow(false);
				locator.Monster.MonstersCard.HighlightOff();
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, (locator.Monster == m_battle.PlayerMonster) ? TweenTarget.Active : TweenTarget.Slot, false));
			}
		}
		for (int j = 0; j < m_opponentMonsters.Count; j++)
		{
			MonsterLocator locator = m_opponentMonsters[j];
			if (targets.Contains(locator.Monster))
			{
				locator.Monster.MonstersCard.ToggleArrow(false);
				locator.Monster.MonstersCard.HighlightOff();
				waitTime = Mathf.Max(waitTime, UpdateMonsterPosition(locator, TweenTarget.Slot, false));
			}
		}
		m_actionSkipGuard = new SpeedUpSkipGuard(m_skipHitArea);
		yield return new WaitForSeconds(waitTime);
	}

	/// <summary>
	/// Pushes a board no-darken lock that EndSkillAnimSeq pops, so the two must run in pairs. For a
	/// human attacker it also hides the attacker's damage text and locks all actions until the end
	/// sequence.
	/// </summary>
	private IEnumerator StartSkillAnimSeq(Monster monster, bool hasTarget, bool showElementalChart)
	{
		m_battle.Board.PushNoDarkenLock();
		if (m_battle.AttackerPlayer == Player.Type.Human)
		{
			m_battle.PlayerMonster.MonstersCard.HideDamageText();
			m_human.LockAllActions = true;
		}
		m_actionSkipGuard = new SpeedUpSkipGuard(m_skipHitArea);
		yield return m_skillCallout.Show(monster, hasTarget, showElementalChart);
	}

	private IEnumerator EndSkillAnimSeq(Monster monster)
	{
		m_skillCallout.Hide();
		// The rest of the sequence runs only once the callout's object has become inactive.
		yield return new WaitWhile(() => m_skillCallout.gameObject.activeSelf);
		// The guard may already be released, so it is disposed only when one is held.
		if (m_actionSkipGuard != null)
		{
			m_actionSkipGuard.Dispose();
			m_actionSkipGuard = null;
		}
		m_battle.Board.PopNoDarkenLock();
		if (m_battle.AttackerPlayer == Player.Type.Human)
		{
			m_human.LockAllActions = false;
			m_battle.PlayerMonster.MonstersCard.ShowDamageText();
		}
	}

	/// <summary>
	/// Shows the skip area for its lifetime and calls onSkip once it is tapped maxTapCount times
	/// with no gap over 0.5 s of unscaled time. For 3 taps, taps at 0.0, 0.3 and 0.7 s skip; taps
	/// at 0.0, 0.3 and 0.9 s reset the count to 1 at the third tap. Reaching the count removes all
	/// listeners, so onSkip fires once. Dispose hides the area and removes every listener on it.
	/// </summary>
	private class MultiTapSkipGuard : IDisposable
	{
		private const float c_tapIntervalThreshold = 0.5f;

		private Button m_skipHitArea;

		private float m_lastTapTime;

		public MultiTapSkipGuard(Button skipHitArea, int maxTapCount, Action onSkip)
		{
			m_skipHitArea = skipHitArea;
			skipHitArea.gameObject.SetActive(true);
			int tapCount = 0;
			skipHitArea.onClick.AddListener(delegate
			{
				float unscaledTime = Time.unscaledTime;
				float elapsed = unscaledTime - m_lastTapTime;
				// Unscaled time keeps the interval in real seconds even when the game's time scale
				// changes.
				if (elapsed > c_tapIntervalThreshold)
				{
					tapCount = 0;
				}
				m_lastTapTime = unscaledTime;
				tapCount++;
				if (tapCount == maxTapCount)
				{
					skipHitArea.onClick.RemoveAllListeners();
					onSkip();
				}
			});
		}

		public void Dispose()
		{
			m_skipHitArea.gameObject.SetActive(false);
			m_skipHitArea.onClick.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Unset never equals a real state, so the first UpdateMonsterPosition call after a locator is
	/// created always moves the monster.
	/// </summary>
	public enum TweenTarget
	{
		Unset = -1,
		Slot = 0,
		Selected = 1,
		Active = 2,
		Holding = 3,
		Attack = 4,
		Skill = 5,
		SelectTarget = 6,
		AttackTarget = 7,
		FinalBlowStart = 8,
		FinalBlowEnd = 9,
		PickMonster = 10,
		OffScreen = 11
	}

	/// <summary>
	/// A class, so a locator passed to UpdateMonsterPosition is the one stored in the list and keeps
	/// the state it was moved to.
	/// </summary>
	private class MonsterLocator
	{
		public Monster Monster;

		/// <summary>
		/// Slot tween for this monster's index. Its transform is the reference that every tween of
		/// this monster is measured against, action tweens included.
		/// </summary>
		public AnimTweenTarget SlotLocator;

		public MonsterBattlePositions2.ActionPositions ActionPositions;

		public TweenTarget ActiveState;
	}

	/// <summary>
	/// Unset forces the next UpdateCameraPosition call to move the camera; Origin resolves to the
	/// origin clone.
	/// </summary>
	public enum CameraTweenTarget
	{
		Unset = -1,
		Origin = 0,
		AttackPick = 1,
		AttackZoom = 2,
		FinalBlowStart = 3,
		FinalBlowZoom = 4,
		EnemyAttack = 5
	}
}
