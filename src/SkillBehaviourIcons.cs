/*
 * Maps a skill definition's IconIdentifier to a sprite from one of two serialized icon sets, a
 * thumbnail set and a large set, which share the same lookup. The asset is loaded lazily from
 * Resources under the name SkillBehaviourIcons and cached in a static field. Any identifier the
 * switch does not list yields the set's PlaceHolderIcon.
 */
using System;
using UnityEngine;

public class SkillBehaviourIcons : Manifest
{
	[Serializable]
	public class IconSet
	{
		[Header("Activated")]
		public SpriteResource Cleave;

		public SpriteResource DoubleStrike;

		public SpriteResource Evade;

		public SpriteResource Taunt;

		public SpriteResource Stealth;

		public SpriteResource Heal;

		public SpriteResource HealMulti;

		public SpriteResource Nuke;

		public SpriteResource NukeMulti;

		public SpriteResource Shroud;

		public SpriteResource Silence;

		public SpriteResource SpellImmune;

		public SpriteResource Enrage;

		public SpriteResource Trap;

		public SpriteResource SkillClone;

		public SpriteResource SkillCharge;

		public SpriteResource SkillDecharge;

		public SpriteResource StatBuffDamage;

		public SpriteResource StatBuffArmour;

		public SpriteResource StatBuffCritical;

		public SpriteResource StatBuffMaxHealth;

		public SpriteResource StatDebuffDamage;

		public SpriteResource StatDebuffArmour;

		public SpriteResource StatDebuffCrit;

		public SpriteResource StatDebuffMaxHealth;

		public SpriteResource PlaceHolderIcon;
	}

	[SerializeField]
	private IconSet m_thumb;

	[SerializeField]
	private IconSet m_large;

	private static SkillBehaviourIcons s_instance;

	public static SkillBehaviourIcons Instance
	{
		get
		{
			// The as cast leaves the cache null when the asset is missing or of another type, so
			// every later access tries Resources.Load again.
			if (s_instance == null)
			{
				s_instance = (Resources.Load("SkillBehaviourIcons") as SkillBehaviourIcons);
			}
			return s_instance;
		}
	}

	private SpriteResource TryGetIconSkillsImpl(SkillDefinition definition, IconSet set)
	{
		// Every lookup writes both identifiers to the Unity log.
		Debug.Log("SKILL ICON ID: " + definition.IconIdentifier);
		Debug.Log("SKILL ID: " + definition.Identifier);
		SpriteResource result = set.PlaceHolderIcon;
		switch (definition.IconIdentifier)
		{
		case SkillIconType.HEAL:
			result = set.Heal;
			break;
		case SkillIconType.HEAL_TEAM:
			result = set.HealMulti;
			break;
		case SkillIconType.NUKE:
			result = set.Nuke;
			break;
		case SkillIconType.NUKE_TEAM:
			result = set.NukeMulti;
			break;
		// Damage over time reuses the single-target nuke sprite.
		case SkillIconType.DAMAGE_OVER_TIME:
			result = set.Nuke;
			break;
		case SkillIconType.STEALTH:
			result = set.Stealth;
			break;
		case SkillIconType.ENRAGE:
			result = set.Enrage;
			break;
		case SkillIconType.TRAP:
			result = set.Trap;
			break;
		case SkillIconType.DOUBLE_STRIKE:
			result = set.DoubleStrike;
			break;
		case SkillIconType.CLEAVE:
			result = set.Cleave;
			break;
		case SkillIconType.SHROUD:
			result = set.Shroud;
			break;
		case SkillIconType.SILENCE:
			result = set.Silence;
			break;
		case SkillIconType.SPELL_IMMUNE:
			result = set.SpellImmune;
			break;
		case SkillIconType.EVADE:
			result = set.Evade;
			break;
		case SkillIconType.SKILL_CHARGE:
			result = set.SkillCharge;
			break;
		case SkillIconType.SKILL_DISCHARGE:
			result = set.SkillDecharge;
			break;
		case SkillIconType.ARMOUR_BUFF:
			result = set.StatBuffArmour;
			break;
		case SkillIconType.DAMAGE_BUFF:
			result = set.StatBuffDamage;
			break;
		case SkillIconType.CRIT_BUFF:
			result = set.StatBuffCritical;
			break;
		case SkillIconType.MAX_HEALTH_BUFF:
			result = set.StatBuffMaxHealth;
			break;
		case SkillIconType.ARMOUR_DEBUFF:
			result = set.StatDebuffArmour;
			break;
		case SkillIconType.DAMAGE_DEBUFF:
			result = set.StatDebuffDamage;
			break;
		case SkillIconType.CRIT_DEBUFF:
			result = set.StatDebuffCrit;
			break;
		case SkillIconType.MAX_DEHEALTH_BUFF:
			result = set.StatDebuffMaxHealth;
			break;
		case SkillIconType.SKILL_CLONE:
			result = set.SkillClone;
			break;
		case SkillIconType.TAUNT:
			result = set.Taunt;
			break;
		}
		return result;
	}

	/// <summary>
	/// The thumbnail and large variants differ only in which IconSet is passed.
	/// </summary>
	public SpriteResource TryGetIconSkills(SkillDefinition definition)
	{
		return TryGetIconSkillsImpl(definition, m_thumb);
	}

	public SpriteResource TryGetLargeIconSkills(SkillDefinition definition)
	{
		return TryGetIconSkillsImpl(definition, m_large);
	}
}
