/*
 * Skill kinds in lowercase, with NULL at zero as the enum default.
 */
namespace AI
{
	public enum SkillType
	{
		NULL,
		taunt,
		stealth,
		enrage,
		trap,
		silence,
		spell_immune,
		shroud,
		evade,
		cleave,
		double_strike,
		skill_clone,
		nuke,
		heal,
		stat_buff,
		stat_debuff,
		life_link,
		charge_skill
	}
}
