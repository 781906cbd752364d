/*
 * Tracks one gem's matching state and the behaviour that decides how it pops. Construct binds the
 * block to its gem, sets the overlay texture and creates a default behaviour. Callers can nominate
 * special behaviour types, and ApplyNominatedBehaviour installs the factory's highest-priority
 * pick. Behaviour returns the special behaviour while one is set and the default otherwise, and
 * Pop forwards to it. Subclasses override FindMatches, MatchedAdjacent and PopGems to widen a
 * match.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Block : ScriptableObject, IComparable<Block> {

	protected Gem m_gem;

	public string Identifier;

	protected Texture2D Overlay;

	[HideInInspector]
	public bool Locked;

	[HideInInspector]
	public bool Matched;

	[HideInInspector]
	public int MatchCount;

	[HideInInspector]
	public bool MatchingAllowed = true;

	private Blocks.BlockBehaviour m_currentBehaviour;
	private Blocks.BlockBehaviour m_defaultBehaviour;

	public Gem Gem {
		get {
			return m_gem;
		}
	}

	public Blocks.BlockBehaviour Behaviour {
		get {
			return m_currentBehaviour == null ? m_defaultBehaviour : m_currentBehaviour;
		}

		set {
			SetBehaviour(value);
		}
	}

	public bool HasSpecialBehaviour {
		get {
			return m_currentBehaviour != null;
		}
	}

	public virtual Block Construct(Gem gem) {
		m_gem = gem;
		Renderer renderer = m_gem.GetComponentInChildren<Renderer>();

		// Both branches write the overlay slot, so the material's overlay always follows this
		// block's Overlay, including when it is null.
		if(Overlay != null) {
			renderer.material.SetTexture("_OverlayTex", Overlay);
		} else { 
			renderer.material.SetTexture("_OverlayTex", null);
		}

		m_defaultBehaviour = SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<Blocks.BlockBehaviour>().Construct(this);

		return this;
	}

	public virtual void MatchedAdjacent(List<Gem> gems, bool matchAdjacent = true) {
		if (!matchAdjacent) {
			return;
		}

		List<Gem> adjacentMatches = SceneSingleton<Board>.Instance.GetMatchingAdjacent(m_gem);

		// The gems list is shared across the whole match. Each gem is added before its Matched
		// call, so the Contains check keeps the recursion from visiting it again.
		foreach (Gem gem in adjacentMatches) {
			if (!gems.Contains(gem)) {
				gems.Add(gem);
				gem.Matched(gems);
			}
		}
	}

	public virtual void FindMatches(List<Gem> gems, bool matchAdjacent = false) {
	}

	public int CompareTo(Block other) {
		// Orders blocks by MatchCount, lowest first; a null other throws.
		return MatchCount.CompareTo(other.MatchCount);
	}

	private List<Type> m_nominatedBehaviours = new List<Type>();

	#region Behaviours
	public bool Pop(bool fromPowerGem = false) {
		return Behaviour.Pop(fromPowerGem);
	}

	public void NominateNewBehaviour<T>() where T : Blocks.BlockBehaviour {
		if (!m_nominatedBehaviours.Contains(typeof(T))) {
			m_nominatedBehaviours.Add(typeof(T));
		}
	}

	public void ApplyNominatedBehaviour() {
		if (m_nominatedBehaviours.Count == 0) {
			return;
		}

		// apply highest priority
		if (!HasSpecialBehaviour) {
            Behaviour = SceneSingleton<GemFactory>.Instance.InstantiateHighestPriorityBehaviour(m_nominatedBehaviours).Construct(this);
		}

        // Nominations are cleared even when a special behaviour already exists, so they are
        // dropped rather than kept for later.
        m_nominatedBehaviours.Clear();
    }

	public void ClearNominatedBehaviours() {
		m_nominatedBehaviours.Clear();
	}

	private void SetBehaviour(Blocks.BlockBehaviour newBehaviour) {
		// A special behaviour already in place is never replaced; RemoveBehaviour must clear it
		// first.
		if (m_currentBehaviour != null) {
			return;
		}

		m_currentBehaviour = newBehaviour;
	}

	public void RemoveBehaviour(Blocks.BlockBehaviour behaviour) {
		if (m_currentBehaviour != null && m_currentBehaviour == behaviour) {
			Destroy(m_currentBehaviour);
			m_currentBehaviour = null;
		}
	}

	#endregion

	#region Override pop execution
	public virtual IEnumerator PopGems(MatchingState.State state, Action<int> GemsPopped, float waitTimeMultiplier) { yield break; }
	#endregion
}
