using System.Collections;
using UnityEngine;

namespace Blocks
{
	/// <summary>
	/// Counts finished matches on the board and explodes the gem after NumActionsTillPopped of
	/// them, turning its cell into null space.
	/// </summary>
	public class DecayBehaviour : BlockBehaviour
	{
		public int NumActionsTillPopped = 3;
		[HideInInspector]
		private int m_actionsCompleted = 0;


		public override BlockBehaviour Construct (Block owner)
		{
			// Base construction runs first so the icon exists before the apply sound is tied to
			// it.
			base.Construct (owner);

			// Listen in for completion of actions in the board.
			SceneSingleton<Board>.Instance.Matching.MatchFinished += OnTapFinished;

			// Sound for applying effect
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutDecayApplied, m_iconInstance);
			return this;
		}

		public override IEnumerator PopCoroutine() 
		{
			//No matter it's the root behaviour or not, decay behaviour will not spread to other tiles.
			//It will always pop coroutine.

			// Stop listening for completion of actions.
			SceneSingleton<Board>.Instance.Matching.MatchFinished -= OnTapFinished;

			// Detach so pop animation can play
			ReparentIcon();

			// Wait for pop animation to finish.
			DetachIcon ( m_popWaitTime );



			// The icon was already handed to the pool above; from here only the gem is animated
			// and removed.
			SkillFX();
			m_owner.Gem.SetPop();
			yield return new WaitForSeconds(m_popWaitTime);

			RestoreBlockState();
			m_owner.RemoveBehaviour(this);



			SceneSingleton<Board>.Instance.DestroyGem(m_owner.Gem);
			GameObject.Destroy(m_owner.Gem.gameObject);
		}

		public void OnTapFinished(int gemCount) 
		{
			m_actionsCompleted += 1;
			// With the default of 3, the first two matches play Decay01 and Decay02 and the third
			// explodes.
			if (m_actionsCompleted >= this.NumActionsTillPopped)
			{
				Explode();
			}
			else
			{
				UpdateDecayState();
			}
		}

		public void UpdateDecayState()
		{
			// Only counts 1 and 2 have a visual; a higher NumActionsTillPopped leaves later ticks
			// silent.
			if (m_actionsCompleted == 1)
			{
				m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutDecayTick, m_iconInstance);
				Animator iconAnimator = m_iconInstance.GetComponentInChildren<Animator>();
				iconAnimator.SetTrigger("Decay01");
			}
			else if (m_actionsCompleted == 2)
			{
				m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutDecayTick, m_iconInstance);
				Animator iconAnimator = m_iconInstance.GetComponentInChildren<Animator>();
				iconAnimator.SetTrigger("Decay02");
			}
		}

		public void Explode()
		{
			Board board = SceneSingleton<Board>.Instance;
			// The cell becomes null space before the gem is removed, so nothing refills that spot.
			board.BoardLayouts.SetAsNullSpace(m_owner.Gem.Column, m_owner.Gem.Row, true);
			// Unsubscribed at once so further matches during the explode coroutine cannot trigger
			// Explode again.
			board.Matching.MatchFinished -= OnTapFinished;

			ReparentIcon();
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutDecayDestroy, m_iconInstance);
			m_owner.Gem.StartCoroutine(ExplodeCoroutine());
		}

		public IEnumerator ExplodeCoroutine()
		{
			//No matter it's the root behaviour or not, decay behaviour will not spread to other tiles.
			//It will always explode.

			Animator animator = m_iconInstance.GetComponentInChildren<Animator>();
			animator.SetTrigger ("DecayExplode");

			SkillFX();
			m_owner.Gem.SetPop();
			yield return new WaitForSeconds(m_popWaitTime);

			DetachIcon();
			RestoreBlockState();
			m_owner.RemoveBehaviour(this);


			SceneSingleton<Board>.Instance.DestroyGem(m_owner.Gem);
			GameObject.Destroy(m_owner.Gem.gameObject);
			// Runs last, once the gem is gone, so the backing reflects the new null space.
			SceneSingleton<BoardBacking>.Instance.UpdateBacking();
		}

		public override string ToString ()
		{
			return string.Format ("[DecayBehaviour]");
		}
	}
}
