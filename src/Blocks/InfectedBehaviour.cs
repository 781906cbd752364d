using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class InfectedBehaviour : BlockBehaviour
	{
		public override BlockBehaviour Construct (Block owner)
		{
			base.Construct (owner);

			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutInfectedApplied, m_iconInstance);
			return this;
		}

		public override bool Pop(bool fromPowerGem)
		{
			// A pop from a power gem neither spreads nor casts; it only clears the infection.
			if (!fromPowerGem)
			{
				SpreadInfection();

				if (m_boardSkill != null)
				{
					// Cast with true whatever RootBehaviour is.
					m_boardSkill.Cast(true);
				}
			}

			// Detach so pop animation can play
			ReparentIcon();

			// Pop animation
			Animator iconAnimator = m_iconInstance.GetComponentInChildren<Animator>();
			iconAnimator.SetTrigger("Exit");
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutInfectedRemoved, m_iconInstance);

			// Wait for pop animation to finish.
			DetachIcon(2); // Wait some sec for full animation of popout

			RestoreBlockState();
			// Removed before base.Pop, so the gem has no behaviour while the destroy coroutine
			// runs.
			m_owner.RemoveBehaviour(this);

			return base.Pop(fromPowerGem);
		}

		public override IEnumerator PopCoroutine() 
		{
			// All the pop logic is the same, we need to popout the icon and spread, and the bang the gem.
			// Yet the base popout function can't handle behaviour that doesn't remove the gem.

			SkillFX();

			// Play Pop FX.
			m_owner.Gem.SetPop();

			// Wait for pop animation to finish.
			yield return new WaitForSeconds(m_popWaitTime);

			// Destroy gem.
			SceneSingleton<Board>.Instance.DestroyGem(m_owner.Gem);
			GameObject.Destroy(m_owner.Gem.gameObject);
		}

		public void SpreadInfection()
		{
			Board board = SceneSingleton<Board>.Instance;
			List<Gem> candidates = board.GetAdjacent(m_owner.Gem.Row, m_owner.Gem.Column);

			// Candidates are filtered by the board before spreading.
			board.FilterMatches(candidates);

			for (int candidate = 0; candidate < candidates.Count; ++candidate)
			{
				Gem candidateGem = candidates[candidate];

				// Spreads only to adjacent unmatched blocks with no special behaviour, so a gem
				// being cleared this turn is not infected.
				if (!candidateGem.Block.Matched && !candidateGem.Block.HasSpecialBehaviour && board.CheckAdjacent(m_owner.Gem, candidateGem, true))
				{
					candidateGem.Block.Behaviour = SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<InfectedBehaviour>().Construct(candidateGem.Block);
				}
			}
		}

		public override string ToString ()
		{
			return string.Format ("[InfectedBehaviour]");
		}
	}
}
