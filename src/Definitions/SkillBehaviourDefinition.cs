/*
 * Describes one skill behaviour: its type, category, turn override, duration and stacking, an
 * Affector for each stat it changes, and status flags and values such as silence, taunt or evade.
 */
using AI;
using static BattleFlow;

namespace Definitions
{
	public class SkillBehaviourDefinition : SkillDefinition
	{
		public SkillType SkillType;
		public SkillBehaviourCategory Category;
		public BattleFlow.State TurnOverride;
		public bool Reversible = false;
		public bool CastsPerTurn = false;
		public string TriggerNext = null;
		public string TargetMonster = null;
		public int LastsForNumberOfTurns = 0;
		public bool StacksWithSelf = false;
		/// <summary>
		/// Each Affector builds its stat resolver from its Stat name after deserialization.
		/// </summary>
		public Affector MaxHealthAffector;
		public Affector CurrentHealthAffector;
		public Affector DamageAffector;
		public Affector CritAffector;
		public Affector ArmourAffector;
		public Affector SkillChargeAffector;
		public bool Silence;
		public bool Trap;
		public bool Taunt;
		public bool Enrage;
		public bool Stealth;
		public float Evade;
		public bool Shroud;
		public float Cleave;
		public float DoubleStrike;
		public bool SpellImmune;
		public int SpeedMod;
		public bool LifeLink;
		public bool SkillClone;
	}
}
