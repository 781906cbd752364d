/*
 * Armour buff. Apply reads a stat from the target or the caster through the affector's resolver,
 * scales it by the multiplier and adds it to the target's ArmourBuff. The running total is kept in
 * m_modification, so Remove takes back exactly that amount. For example, two applies of 5 are
 * removed as 10.
 */
using UnityEngine;
using Skills.Modifications;

namespace Skills.Modifications
{
	public class ArmourModification : SkillModification
	{
		private float m_modification;
		
		protected override void Apply()
		{
			float multiplier = Behaviour.Definition.ArmourAffector.Multiplier;
			
			float value;
			if (Behaviour.Definition.ArmourAffector.UseTargetsStat)
			{
				value = Behaviour.Definition.ArmourAffector.Resolver.GetValue(m_target) * multiplier;
			}
			else
			{
				value = Behaviour.Definition.ArmourAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier;
			}
			m_modification += value;
			m_target.Stats.ArmourBuff += value;
			MM.Log.DebugGreen("Skill: Buff Armour: {0} + {1}", m_target.Definition.LocalizedName, m_modification );
		}
		
		protected override void Remove()
		{
			m_target.Stats.ArmourBuff -= m_modification;
			m_modification = 0f;
		}
	}
}
