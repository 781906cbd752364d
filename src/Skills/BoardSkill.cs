/*
 * Links a board block to an optional skill behaviour looked up by identifier. Casting runs as a
 * coroutine on the block's gem: it makes the battle's player monster the caster, finds targets,
 * activates, waits 0.3 seconds and then casts.
 */
using Definitions;
using System.Collections;
using UnityEngine;

namespace Skills
{
	public class BoardSkill
	{
		private Block m_owner         = null;
		private SkillBehaviour m_behaviour = null;

		public BoardSkill Construct(Block owner, string skillBehaviour)
		{
			// An empty identifier leaves both fields null, and so does an identifier with no
			// matching definition for the behaviour; in both cases Cast does nothing.
			if (string.IsNullOrEmpty(skillBehaviour))
			{
				// no skill for this block
				return this;
			}

			m_owner = owner;
			SkillBehaviourDefinition skillBehaviourDefinition = MonstersDatabase.Instance.SkillBehaviours.Find(x => x.Identifier == skillBehaviour);
			if (skillBehaviourDefinition)
			{
				m_behaviour = SkillBehaviour.CreateInstance<SkillBehaviour>().Construct(null, skillBehaviourDefinition);
			}
			return this;
		}

		private void OnDestroy()
		{
			if (m_behaviour != null)
			{
				Object.Destroy(m_behaviour);
				m_behaviour = null;
			}
		}

		public void Cast(bool ignorePassiveSkills)
		{
			if (m_behaviour != null)
			{
				m_behaviour.IgnorePassiveSkillTriggers = ignorePassiveSkills;
				m_owner.Gem.StartCoroutine(CastCoroutine());
			}
		}

		public IEnumerator CastCoroutine()
		{
			m_behaviour.CastingMonster = Battle.Instance.PlayerMonster;
			m_behaviour.Targetting.Find(m_behaviour.CastingMonster);
			m_behaviour.Activate();

			SkillVisualFX();

			yield return new WaitForSeconds(0.3f);

			m_behaviour.Cast(false); 
		}


		public void SkillVisualFX()
		{
			
		}
	}
}
