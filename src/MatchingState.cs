/*
 * Runs a match from first press to finish. Board input events drive it: a press previews the match
 * by gathering the matching gems and any bonus power gem, a selection starts the pop phase, and a
 * release cancels a preview that has not started. The pop phase coroutine marks the gems matched,
 * charges the attack and skill effects, pops gems one at a time, waits for them to be destroyed,
 * places the bonus gem, and spawns new gems. It then runs again for each primed power gem, halving
 * the pop delay at each step by default. m_state carries the match between these steps, while
 * m_processingMatch and Board.Busy block new matches until MatchFinished fires.
 */
using Blocks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MatchingState : MonoBehaviour
{
	/// <summary>
	/// Per-match data shared by every step of one pop phase, including chained power gem
	/// activations.
	/// </summary>
	public class State
	{
		public int TotalGemsPopped;
		public Gem PrimaryGem;
		public bool PowerGemActivating;
		public List<Gem> Matches = new List<Gem>();
		public List<Gem> BonusPowerGems = new List<Gem>();
		public List<Gem> PrimedPowerGems = new List<Gem>();
		public List<Gem> BeingDestroyed = new List<Gem>();
		public List<GemDescriptor> RecentlyDestroyed = new List<GemDescriptor>();
	}
	[SerializeField]
	private AttackChargeEffect m_attackChargeEffectPrefab;
	[SerializeField]
	private SkillChargeEffect m_skillChargeEffectPrefab;
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one referenced.
	/// </summary>
	public static MatchingState Instance;
	public bool DisableMatching;
	public SkillChargingEffect Prefab;
	private AttackChargeEffect m_attackChargeEffect;
	private SkillChargeEffect m_skillChargeEffect;
	private AudioTriggerIDs m_audioTriggerIDs;
	private Board m_board;
	private MatchingState.State m_state;
	private bool m_processingMatch;
	private bool m_interruptMatch;
	/// <summary>
	/// Events start as empty delegates so they can be invoked without null checks.
	/// </summary>
	public Action<Gem, List<Gem>, Gem, float> MatchPreviewed = delegate(Gem a, List<Gem> b, Gem c, float d)
	{
	};
	public Action<List<Gem>> MatchCancelled = delegate(List<Gem> a)
	{
	};
	public Action<List<Gem>> MatchChosen = delegate(List<Gem> a)
	{
	};
	public Action<int> GemsPopped = delegate(int a)
	{
	};
	public Action<int> MatchFinished = delegate(int a)
	{
	};
	public Action PopPhaseStarted = delegate
	{
	};
	/// <summary>
	/// When true, the pop phase waits for the attack charge commit to finish before ending;
	/// otherwise the commit runs alongside.
	/// </summary>
	public bool WaitForAttackNumber = true;
	public float PopWaitTime = 0.02f;
	public float WaitTimeMultiplier = 1f;
	[SerializeField]
	private float WaitTimeMultiplierStep = 2f;
	private float GetPopWaitTime
	{
		get
		{
			return this.PopWaitTime * this.WaitTimeMultiplier;
		}
	}
	private static int CompareGems(Gem a, Gem b)
	{
		// Orders power gems after normal gems; PopGems walks the list in reverse, so power gems
		// are handled first. List.Sort is unstable, so the order among normal gems may change.
		if (a == b)
		{
			return 0;
		}
		if (a.Block is PowerGem)
		{
			return (b.Block is PowerGem) ? 0 : 1;
		}
		return (b.Block is PowerGem) ? -1 : 0;
	}
	private void Awake()
	{
		MatchingState.Instance = this;
		this.m_board = SceneSingleton<Board>.Instance;
		this.m_audioTriggerIDs = AudioTriggerIDs.Instance;
		// Only the skill charge effect is created here; the attack effect is taken from the pool
		// for each match.
		this.m_skillChargeEffect = UnityEngine.Object.Instantiate<SkillChargeEffect>(this.m_skillChargeEffectPrefab);
	}
	private void OnEnable()
	{
		// Subscribes while enabled; OnDisable removes an equal delegate, which detaches this
		// handler.
		this.m_board.Input.OnBoardInputChanged += new Action<BoardInput.State, Gem>(this.OnBoardGemInputUpdated);
	}
	private void OnDisable()
	{
		this.m_board.Input.OnBoardInputChanged -= new Action<BoardInput.State, Gem>(this.OnBoardGemInputUpdated);
	}
	private void OnStartBattle()
	{
		// Stops any running pop phase coroutines.
		base.StopAllCoroutines();
	}
	public void PreviewMatch(Gem gem)
	{
		// A new State replaces any earlier preview; the pressed gem goes in first so FindMatches
		// extends from it.
		this.m_state = new MatchingState.State();
		this.m_state.Matches.Add(gem);
		this.m_board.FindMatches(gem, this.m_state.Matches);
		this.m_state.Matches.Sort(new Comparison<Gem>(MatchingState.CompareGems));
		this.m_state.PrimaryGem = gem;
		// The bonus power gem already exists during the preview, so CancelMatch must destroy it if
		// the match never starts.
		Gem gem2 = SceneSingleton<GemFactory>.Instance.CreatePowerGemFromMatch(this.m_state.Matches.Count, gem.Column, gem.Row, SceneSingleton<Battle>.Instance.PlayerMonster);
		if (gem2 != null)
		{
			this.m_state.BonusPowerGems.Add(gem2);
		}
		this.MatchPreviewed(gem, this.m_state.Matches, gem2, this.CalculateDamage(this.m_state.Matches));
	}
	/// <summary>
	/// Depends on the state built by PreviewMatch; calling it without a preview dereferences a null
	/// state.
	/// </summary>
	public void StartMatch(Gem gem)
	{
		this.m_processingMatch = true;
		this.m_interruptMatch = false;
		this.m_board.Busy = true;
		if (this.m_state.BonusPowerGems.Count > 0)
		{
			// Reparents the first bonus gem under GemPerant while keeping its world position.
			this.m_state.BonusPowerGems[0].transform.SetParent(SceneSingleton<GemFactory>.Instance.GemPerant.transform, true);
		}
		this.MatchChosen(this.m_state.Matches);
		this.m_attackChargeEffect = SceneSingleton<ObjectPool>.Instance.SpawnByComponent<AttackChargeEffect>(this.m_attackChargeEffectPrefab, null, true);
		base.StartCoroutine(this.PopPhase(this.m_state));
	}
	public void StartMatch(List<Gem> gems)
	{
		// Starts a match straight from a list, with no preview, bonus power gem or MatchChosen
		// event; the first gem becomes the primary, so the list must not be empty.
		this.m_state = new MatchingState.State();
		this.m_state.Matches = gems;
		this.m_state.PrimaryGem = gems[0];
		this.m_processingMatch = true;
		this.m_interruptMatch = false;
		this.m_board.Busy = true;
		this.m_attackChargeEffect = SceneSingleton<ObjectPool>.Instance.SpawnByComponent<AttackChargeEffect>(this.m_attackChargeEffectPrefab, null, true);
		base.StartCoroutine(this.PopPhase(this.m_state));
	}
	public void CancelMatch()
	{
		// Cancels only a preview that has not started processing; during a running match it does
		// nothing.
		if (!this.m_processingMatch && this.m_state != null)
		{
			for (int i = 0; i < this.m_state.BonusPowerGems.Count; i++)
			{
				// This passes the gem's GameObject, so the whole bonus gem is removed from the scene.
				UnityEngine.Object.Destroy(this.m_state.BonusPowerGems[i].gameObject);
			}
			this.MatchCancelled(this.m_state.Matches);
			this.m_state = null;
		}
	}
	public void InterruptMatch()
	{
		// Checked only when deciding whether to chain into the next primed power gem, so the
		// current pass still runs to the end.
		this.m_interruptMatch = true;
	}
	private IEnumerator PopPhase(MatchingState.State state)
	{
		this.PopPhaseStarted();
		state.Matches.ForEach(delegate(Gem x)
		{
			x.Block.Matched = true;
		});
		this.m_attackChargeEffect.Charge(state.PrimaryGem, this.CalculateDamage(state.Matches));
		if (NUF.SkillChargeEnabled())
		{
			this.m_skillChargeEffect.Charge(state.Matches);
		}
		// In chained passes the power gem's block pops its own matches; the first pass uses
		// PopGems.
		if (state.PowerGemActivating)
		{
			yield return state.PrimaryGem.Block.Behaviour.PreGemsPopped();
			yield return state.PrimaryGem.Block.PopGems(state, this.GemsPopped, this.WaitTimeMultiplier);
		}
		else
		{
			yield return this.PopGems(state);
		}
		// Popped gems must be gone before the bonus gem claims its cell and before spawning fills
		// the empty cells.
		yield return this.WaitTillGemsFinishedPopping(state);
		yield return this.PositionBonusPowerGems(state);
		yield return this.SpawnNewGems(state);
		// Chains into the next primed power gem: it becomes the primary, its block gathers the
		// gems it affects, and the phase recurses with the same state, so TotalGemsPopped keeps
		// accumulating.
		if (state.PrimedPowerGems.Count > 0 && !this.m_interruptMatch)
		{
			Gem powerGem = state.PrimedPowerGems[0];
			state.PrimedPowerGems.Remove(powerGem);
			state.PrimaryGem = powerGem;
			state.PowerGemActivating = true;
			state.Matches.Clear();
			powerGem.Block.FindMatches(state.Matches, false);
			// Makes sure the power gem itself pops even if its FindMatches left it out.
			if (!state.Matches.Contains(powerGem))
			{
				state.Matches.Add(powerGem);
			}
			this.IncreaseWaitTimeMultiplier();
			yield return this.PopPhase(state);
		}
		else
		{
			if (this.WaitForAttackNumber)
			{
				yield return this.m_attackChargeEffect.Commit();
			}
			else
			{
				base.StartCoroutine(this.m_attackChargeEffect.Commit());
			}
			this.m_skillChargeEffect.Commit();
			// Busy and m_processingMatch clear only after the whole chain ends, so input stays
			// locked across chained activations.
			this.m_board.Busy = false;
			this.m_processingMatch = false;
			this.ResetWaitTime();
			this.MatchFinished(state.TotalGemsPopped);
		}
		yield break;
	}
	private IEnumerator ChargeMonsterAttackWithGems(MatchingState.State state)
	{
		SceneSingleton<Battle>.Instance.PlayerMonster.Populator.ShowAttackChargeEffect(state.Matches, this.Prefab);
		yield break;
	}
	private IEnumerator ChargeMonsterActiveSkill(MatchingState.State state)
	{
		using (List<Monster>.Enumerator playerMonsterEnumerator = SceneSingleton<Battle>.Instance.PlayerMonsters.GetEnumerator())
		{
			while (playerMonsterEnumerator.MoveNext())
			{
				Monster monster = playerMonsterEnumerator.Current;
				if (monster.Health.Alive)
				{
					monster.ActivatedSkills.Charge(state.Matches);
				}
			}
		}
		yield break;
	}
	private IEnumerator PopGems(MatchingState.State state)
	{
		int gemsPopped = 0;
		Board board = SceneSingleton<Board>.Instance;
		// Iterates over a reversed copy because gems are removed from state.Matches inside the
		// loop.
		List<Gem> reversedMatches = new List<Gem>(state.Matches);
		reversedMatches.Reverse();
		// Deadlines accumulate from the start time, so a slow frame shortens later waits instead
		// of pushing back the whole sequence.
		float waitUntilTime = Time.time;
		int i = 0;
		while (i < reversedMatches.Count)
		{
			Gem gem = reversedMatches[i];
			if (gem.Block is PowerGem)
			{
				// A power gem is primed once and taken out of the matches instead of being popped;
				// it fires later in its own chained pass.
				if (!state.PrimedPowerGems.Contains(gem))
				{
					PowerGem powerGem = gem.Block as PowerGem;
					powerGem.Prime();
					state.PrimedPowerGems.Add(gem);
					state.Matches.Remove(gem);
					waitUntilTime += this.GetPopWaitTime;
					yield return new WaitWhile(() => Time.time < waitUntilTime);
				}
			}
			else if (gem.Block.Pop(state.PowerGemActivating))
			{
				// Pop returned true, so the gem counts, is tracked until destroyed, and leaves a
				// descriptor for later reference.
				gemsPopped++;
				state.BeingDestroyed.Add(gem);
				state.Matches.Remove(gem);
				GemDescriptor description = new GemDescriptor(gem);
				description.MatchedFromPowerGem = state.PowerGemActivating;
				state.RecentlyDestroyed.Add(description);
				// Neighbours of the popped cell are told about the pop through their behaviours.
				List<Gem> adjacentGems = board.GetAdjacent(description.Column, description.Row);
				int j = 0;
				while (j < adjacentGems.Count)
				{
					adjacentGems[j].Block.Behaviour.AdjacentGemPopped(description);
					j++;
				}
				SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(this.m_audioTriggerIDs.Board.GemPop, gem.gameObject);
				waitUntilTime += this.GetPopWaitTime;
				yield return new WaitWhile(() => Time.time < waitUntilTime);
			}
			i++;
		}
		// The total accumulates across chained passes, while GemsPopped reports only this pass.
		state.TotalGemsPopped += gemsPopped;
		this.GemsPopped(gemsPopped);
		yield break;
	}
	private IEnumerator WaitTillGemsFinishedPopping(MatchingState.State state)
	{
		int i = 0;
		while (i < state.BeingDestroyed.Count)
		{
			// Unity's bool conversion makes a destroyed gem read as false, so each wait ends once
			// that gem has been destroyed.
			yield return new WaitUntil(() => !state.BeingDestroyed[i]);
			i++;
		}
		state.BeingDestroyed.Clear();
		yield break;
	}
	private IEnumerator PositionBonusPowerGems(MatchingState.State state)
	{
		if (state.BonusPowerGems.Count > 0)
		{
			Gem gem = state.BonusPowerGems[0];
			// The bonus gem is placed only when the board reports nothing at its cell; otherwise
			// it stays in BonusPowerGems.
			if (!this.m_board.GetAtPosition(gem.Column, gem.Row))
			{
				gem.DisablePositioning = false;
				this.m_board.SetGemAtIndex(gem, gem.Column, gem.Row);
				state.BonusPowerGems.Remove(gem);
			}
		}
		yield break;
	}
	private IEnumerator SpawnNewGems(MatchingState.State state)
	{
		yield return this.m_board.Spawn(0, null);
		yield break;
	}
	private static int GetSquaredGemDistance(GemDescriptor g, int sourceCol, int sourceRow)
	{
		// Example: a gem at column 2, row 3 with source column 5, row 7 gives 16 + 9 = 25; squared
		// distances sort in the same order as true distances.
		int rowDelta = sourceRow - g.Row;
		int columnDelta = sourceCol - g.Column;
		return rowDelta * rowDelta + columnDelta * columnDelta;
	}
	private float CalculateDamage(List<Gem> matches)
	{
		if (matches == null)
		{
			return 0f;
		}
		float damage = 0f;
		foreach (Gem gem in matches)
		{
			if (gem != null)
			{
				// Each non-null gem adds exactly 1, so five matched gems give a damage of 5.
				float gemDamage = 1f;
				damage += gemDamage;
			}
		}
		return damage;
	}
	private void OnBoardGemInputUpdated(BoardInput.State state, Gem gem)
	{
		switch (state)
		{
		case BoardInput.State.None:
			this.CancelMatch();
			break;
		case BoardInput.State.GemPressed:
			// Presses while the board is busy are ignored, leaving any existing preview untouched.
			if (!this.m_board.Busy)
			{
				if (gem.Block.MatchingAllowed)
				{
					this.PreviewMatch(gem);
				}
				else
				{
					this.CancelMatch();
				}
			}
			break;
		case BoardInput.State.GemSelected:
			if (this.DisableMatching)
			{
				return;
			}
			// Needs an existing preview and no running match; a gem that cannot match leaves the
			// preview as it is.
			if (gem.Block.MatchingAllowed && !this.m_processingMatch && this.m_state != null)
			{
				this.StartMatch(gem);
			}
			break;
		}
	}
	private void ResetWaitTime()
	{
		this.WaitTimeMultiplier = 1f;
		this.m_board.ResetWaitTimes();
	}
	private void IncreaseWaitTimeMultiplier()
	{
		// Dividing shortens the wait: with step 2, the multiplier goes 1, 0.5, 0.25 across chained
		// activations.
		this.WaitTimeMultiplier /= this.WaitTimeMultiplierStep;
		this.m_board.IncreaseWaitTimeMultiplier();
	}
}
