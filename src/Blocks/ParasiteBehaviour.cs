using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class ParasiteBehaviour : BlockBehaviour
	{
		[HideInInspector]
		private Board m_board;
		[HideInInspector]
		private BoardView m_boardView;

		public float BehaviourWaitTime = 0.025f;
		public float PreviewMatchesWaitTime = 1f;
		public float DestroyMatchesWaitTime = 0.02f;
		[HideInInspector]
		private List<Gem> m_destroy = new List<Gem>();

		public override BlockBehaviour Construct(Block owner)
		{
			base.Construct(owner);

			// Lock behaviour and don't allow matches against this gem.
			m_owner.Locked = true;
			m_owner.MatchingAllowed = false;

			// Caching these can cause problem since the Board becomes less of a singleton
			m_board = SceneSingleton<Board>.Instance;
			// Board and view are read once here and reused for this behaviour's life.
			m_boardView = SceneSingleton<BoardView>.Instance;

			// Sound for applying effect
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutParasiteApplied, m_iconInstance);
			return this;
		}

		public override bool Pop(bool fromPowerGem = false)
		{
			// Matching cannot remove a parasite; this keeps the gem on the board.
			return false;
		}

		public override IEnumerator BoardPhase()
		{
			// Remove any behaviours nominated by the player's team attack
			m_owner.ClearNominatedBehaviours();

			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutParasiteActivated, m_iconInstance);

			return MatchCoroutine();
		}

		public IEnumerator MatchCoroutine()
		{
			List<Gem> matches = new List<Gem>() { m_owner.Gem };
			m_board.FindMatches(m_owner.Gem, matches);

			// The list starts with the parasite itself, so a count of 1 means no gem matched.
			if (matches.Count == 1)
			{
				// No matches, breakout early
				yield break;
			}

			// The board stays busy from the preview until all behaviours are applied.
			m_board.Busy = true;
			yield return Preview(matches);

			if (m_owner.Gem != null) // This may have been deleted via battle, so check for a valid reference
			{
				// The gem's element picks the behaviour given to its matches; other elements
				// nominate nothing but still apply.
				switch (m_owner.Gem.Element.Identifier)
				{
				case Element.Type.Dark:
					NominateNewBehaviour<InfectedBehaviour>(matches);
					break;
				case Element.Type.Water:
					NominateNewBehaviour<FrozenBehaviour>(matches);
					break;
				case Element.Type.Earth:
					NominateNewBehaviour<LockBehaviour>(matches);
					break;
				case Element.Type.Light:
					NominateNewBehaviour<SnareBehaviour>(matches);
					break;
				case Element.Type.Fire:
					NominateNewBehaviour<DecayBehaviour>(matches);
					break;
				}

				yield return ApplyBehaviours(matches);
			}

			m_board.Busy = false;
		}

		public IEnumerator Preview(List<Gem> matches)
		{
			m_boardView.BoardLines.RemoveLines();
			m_boardView.SetGemsTouched(false);
			m_boardView.BoardLines.DrawLines(matches);

			// wait a bit to player sees the effect
			yield return new WaitForSeconds(PreviewMatchesWaitTime);

			m_boardView.BoardLines.RemoveLines();
		}

		private void NominateNewBehaviour<T>(List<Gem> matches) where T : BlockBehaviour
		{
			for (int i = 0; i < matches.Count; ++i)
			{
				if (matches[i] != m_owner.Gem && !matches[i].Block.HasSpecialBehaviour) // Don't replace self or special blocks
				{
					matches[i].Block.NominateNewBehaviour<T>();
				}
			}
		}

		private IEnumerator ApplyBehaviours(List<Gem> matches)
		{
			for (int i = 0; i < matches.Count; ++i)
			{
				if (matches[i] != m_owner.Gem && !matches[i].Block.HasSpecialBehaviour) // Don't replace self or special blocks
				{
					matches[i].Block.ApplyNominatedBehaviour();
					// A short pause after each gem staggers the visual updates.
					yield return new WaitForSeconds(BehaviourWaitTime);
				}
			}
		}
	}
}
