/*
 * Armour-buff block behaviour: on pop it casts its board skill, runs the base spread step before
 * gems pop, and plays an exit that differs for the root behaviour and its replicated copies.
 */
using System.Collections;
using UnityEngine;
using MelriLor.Core;

namespace Blocks
{
	public class ArmourBuffBehaviour : BlockBehaviour
	{

		public override bool Pop(bool fromPowerGem)
		{
			if (m_boardSkill != null)
			{
				// Cast receives true for replicated copies and false for the root behaviour.
				m_boardSkill.Cast(!RootBehaviour);
			}
			return base.Pop(fromPowerGem);
		}

		public override IEnumerator PreGemsPopped()
		{
			yield return SpreadBehaviour();
		}

		public override BlockBehaviour ReplicateBehaviour(Block owner)
		{
			BlockBehaviour behaviour = SceneSingleton<GemFactory>.Instance.InstantiateBehaviour<ArmourBuffBehaviour> ().Construct (owner);
			// Copies are marked non-root, so their pop plays SkillFX rather than detaching the
			// species icon.
			behaviour.RootBehaviour = false;
			return behaviour;
		}

		public override IEnumerator PopCoroutine()
		{
			if(RootBehaviour)
			{
				// The root triggers its icon's Exit animation and detaches it with a 3-second
				// argument before the shared pop animation.
				ReparentIcon();

				Animator speciesAnimator = m_iconInstance.GetComponentInChildren<Animator>();
				speciesAnimator.SetTrigger("Exit");
				DetachIcon(3.0f);
			}
			else
			{
				SkillFX();
			}

			Animator animator = m_owner.Gem.GetComponent<Animator>();
			animator.SetTrigger("Pop");

			yield return new WaitForSeconds(m_popWaitTime);

			DetachIcon();
			DestroyGem();
		}
	}
}
