/*
 * Overlays an icon on its block and plays audio when the snare is applied and when it is removed.
 * On pop it tears itself down before deferring to the base pop.
 */
using System.Collections;
using UnityEngine;

namespace Blocks {
	public class SnareBehaviour : BlockBehaviour {
		public override BlockBehaviour Construct(Block owner) {
			base.Construct(owner);

			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutSnareApplied, m_iconInstance);
			return this;
		}

		public override void AttachIcon() {
			if (Icon != null && m_iconInstance == null) {
				m_iconInstance = SceneSingleton<ObjectPool>.Instance.Spawn(Icon, m_owner.Gem.OverlayLocator.transform, true);

				// Random.Range with ints excludes the maximum, so the animator gets 0, 1 or 2.
				int animIndex = Random.Range(0, 3);
				Animator animator = m_iconInstance.GetComponentInChildren<Animator>();
				animator.SetInteger("RotateAngle", animIndex);
			}
		}

		public override bool Pop(bool fromPowerGem) {
			// Only a direct pop, not one caused by a power gem, casts the board skill.
			if (!fromPowerGem && m_boardSkill != null) {
				m_boardSkill.Cast(ignorePassiveSkills: true);
			}

			ReparentIcon();

			Animator goodbyeAnimation = m_iconInstance.GetComponentInChildren<Animator>();
			goodbyeAnimation.enabled = true;
			goodbyeAnimation.SetTrigger("Exit");

			DetachIcon(2.0f);
			RestoreBlockState();
			// RemoveBehaviour destroys this object, but Unity defers destruction to the end of the
			// frame, so base.Pop still runs.
			m_owner.RemoveBehaviour(this);
			return base.Pop(fromPowerGem);
		}

		public override IEnumerator PopCoroutine() {
			SkillFX();

			m_owner.Gem.SetPop();
			m_audioManager.TriggerAudio(m_audioTriggerIDs.Board.LayoutSnareRemoved, m_iconInstance);
			yield return new WaitForSeconds(m_popWaitTime);

			SceneSingleton<Board>.Instance.DestroyGem(m_owner.Gem);
			Destroy(m_owner.Gem.gameObject);
		}


		public override string ToString() {
			return string.Format("[SnareBehaviour]");
		}
	}
}
