using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	/// <summary>
	/// Freezes a gem so it cannot move or match; it thaws when an adjacent gem pops and spreads to
	/// neighbours each turn.
	/// </summary>
	public class FrozenBehaviour : BlockBehaviour
	{
		public float AmountFrozenToFreezeGem = 4;
		public float DiagonalSpreadWeight = 1.5f;
		public float AdjacentSpreadWeight = 2f;

		/// <summary>
		/// Construct and lock the block the attached behanviour
		/// </summary>
		/// <param name="owner">Owner.</param>
		public override BlockBehaviour Construct(Block owner)
		{
			base.Construct(owner);

			// Lock behaviour
			m_owner.Locked = true;
			// This lock is undone through RestoreBlockState when the behaviour pops.
			m_owner.MatchingAllowed = false;

			// Sound for applying effect
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutFreezeApplied, m_iconInstance);

			return this;
		}

		/// <summary>
		/// Frozens gems are exposed when an adjacent gem is destroyed
		/// </summary>
		public override bool Pop(bool fromPowerGem = false)
		{
			// Detach so pop animation can play
			ReparentIcon();

			// Pop animation
			Animator iconAnimator = m_iconInstance.GetComponentInChildren<Animator>();
			// The icon animator is enabled here before the exit trigger.
			iconAnimator.enabled = true;
			iconAnimator.SetTrigger("Exit");

			// Wait for pop animation to finish.
			DetachIcon(2); // Wait some sec for full animation of popout

			RestoreBlockState();
			m_owner.RemoveBehaviour(this);

			// Returns false: the behaviour is removed and the gem stays on the board.
			return false;
		}

		/// <summary>
		/// Handle frozen gems spreading to neighbouring gems.
		/// This process occurs on a turn basis, not per match.
		/// </summary>
		public override void PreBoardPhase()
		{
			// No spreading on the first turn.
			if (SceneSingleton<Battle>.Instance.TurnsPlayed > 1)
			{
				Board board = SceneSingleton<Board>.Instance;

				List<Gem> gems = board.GetAdjacent(m_owner.Gem.Row, m_owner.Gem.Column);
				for (int candidate = 0; candidate < gems.Count; ++candidate)
				{
					Gem candidateGem = gems[candidate];
					List<Gem> candidateDirectGems = board.GetDirectAdjacent(candidateGem.Row, candidateGem.Column);
					List<Gem> candidateDiagonalGems = board.GetDiagonals(candidateGem.Row, candidateGem.Column);

					List<Gem> candidateDirectGemsOfFrozen = candidateDirectGems.FindAll(x => x.Block.Behaviour is FrozenBehaviour);
					List<Gem> candidateDiagonalGemsOfFrozen = candidateDiagonalGems.FindAll(x => x.Block.Behaviour is FrozenBehaviour);

					// Direct 2 and diagonal 1.5 against threshold 4: two frozen direct neighbours
					// (4) or one direct and two diagonal (5) freeze the candidate, but two
					// diagonals (3) do not.
					float totalFrozenEffectNumber = candidateDiagonalGemsOfFrozen.Count * DiagonalSpreadWeight + candidateDirectGemsOfFrozen.Count * AdjacentSpreadWeight;

					if (totalFrozenEffectNumber >= AmountFrozenToFreezeGem)
					{
						// Only nominated here; the change is applied later in BoardPhase, so this
						// turn's count is not changed by new freezes.
						candidateGem.Block.NominateNewBehaviour<FrozenBehaviour>();
					}
				}
			}
		}

		/// <summary>
		/// Pop the gem upon an adjacent gem popping
		/// </summary>
		public override void AdjacentGemPopped(GemDescriptor gemPopped)
		{
			// A gem popped by a power gem thaws this only if it is itself a power gem type.
			if (!gemPopped.MatchedFromPowerGem || gemPopped.BlockType.BaseType == typeof(PowerGem))
			{
				Board board = SceneSingleton<Board>.Instance;
				if (board.CheckAdjacent(m_owner.Gem, gemPopped.Row, gemPopped.Column, true))
				{
					// pop for per gem affects
					Pop ();
				}
			}
		}

		public override string ToString ()
		{
			return string.Format ("[FrozenBehaviour]");
		}
	}
}
