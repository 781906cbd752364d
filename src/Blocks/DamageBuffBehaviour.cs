using System.Collections;
using UnityEngine;

namespace Blocks 
{
	public class DamageBuffBehaviour : BlockBehaviour
	{
		public override bool Pop(bool fromPowerGem)
		{
			if (m_boardSkill != null)
			{
				// A replicated copy casts with true and the root with false, so the skill can tell
				// a supporting cast from the main one.
				m_boardSkill.Cast(!RootBehaviour);
			}

			return base.Pop (fromPowerGem);
		}

		/// <summary>
		/// Spread behaviours to surrounding gems prior to popping
		/// </summary>
		public override IEnumerator PreGemsPopped()
		{
			yield return SpreadBehaviour();
		}

		public override BlockBehaviour ReplicateBehaviour(Block owner)
		{
			// Copies keep RootBehaviour false, so they skip the icon exit animation and play only
			// SkillFX when popped.
			BlockBehaviour behaviour = SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<DamageBuffBehaviour>().Construct (owner);
			// A replicated gem should not reattach it's icon upon destruction
			behaviour.RootBehaviour = false;
			return behaviour;
		}

		public override IEnumerator PopCoroutine() 
		{
			//Only do these logic if the behaviour is root behaviour.
			//Only root behaviour gem need animation and attach icon.
			if (RootBehaviour)
			{
				// Detach so pop animation can play
				ReparentIcon();

				// Exit Effect
				Animator iconAnimator = m_iconInstance.GetComponentInChildren<Animator>();
				// Only the root has an icon to animate; this assumes the icon holds an Animator
				// child.
				iconAnimator.SetTrigger("Exit");

				// Wait for pop animation to finish.
				DetachIcon (3f); // Wait some sec for full animation of popout
			}
			else 
			{
				SkillFX();
			}

			Animator gemAnimator = m_owner.Gem.GetComponent<Animator>();
			// The gem plays its own Pop trigger here rather than calling SetPop.
			gemAnimator.SetTrigger("Pop");

			yield return new WaitForSeconds(m_popWaitTime);

			DetachIcon();
			DestroyGem();
		}
	}
}
