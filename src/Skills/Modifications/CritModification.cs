/*
 * Critical-chance buff built like the armour one. The resolved stat times the multiplier is added
 * to CriticalBuff and summed in m_modification, so Remove subtracts the exact total and resets it.
 */
using Skills.Modifications;

namespace Skills.Modifications
{
	public class CritModification : SkillModification
	{
		private float m_modification;
		
		protected override void Apply()
		{
			float multiplier = Behaviour.Definition.CritAffector.Multiplier;
			
			float value;
			// UseTargetsStat chooses whose stat feeds the resolver. For example, a crit of 0.2
			// with a multiplier of 0.5 adds 0.1.
			if (Behaviour.Definition.CritAffector.UseTargetsStat)
			{
				value = Behaviour.Definition.CritAffector.Resolver.GetValue(m_target) * multiplier;
			}
			else
			{
				value = Behaviour.Definition.CritAffector.Resolver.GetValue(Behaviour.CastingMonster) * multiplier;
			}
			m_modification += value;
			m_target.Stats.CriticalBuff += value;
			MM.Log.DebugGreen("Skill: Buff Crit: {0} + {1}", m_target.Definition.LocalizedName, m_modification );
		}
		
		protected override void Remove()
		{
			m_target.Stats.CriticalBuff -= m_modification;
			m_modification = 0f;
		}
	}
}
