/*
 * Shows a monster's stats before and after evolution, plus its tier stars. The old stats come from
 * the type one tier lower, combined with the same subtype and level. The new stats come from the
 * current definition. Damage, armour and critical are each a type multiplier times a subtype base
 * value. Critical is multiplied by 100 and shown with a percent sign.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class UIMonsterEvolutionStats : MonoBehaviour {

	private const int MaxTier = 7;

	public List<UITierStar> Stars;

	public Text OldDamageValueText;
	public Text OldArmourValueText;
	public Text OldCriticalValueText;
	public Text OldHealthValueText;

	public Text NewDamageValueText;
	public Text NewArmourValueText;
	public Text NewCriticalValueText;
	public Text NewHealthValueText;

	private MonsterDefinition m_monster;

	public void SetMonster(MonsterDefinition definition) {
		m_monster = definition;

		SetupOldStats();
		SetupNewStats();
		SetupTierStars();
	}

	private void SetupOldStats() {
		// The type is looked up at Tier - 1 with the same type key. If it or the subtype is
		// missing, the old texts keep their earlier values.
		MonsterType monsterType = MonstersDatabase.Instance.GetType(m_monster.Type.Type, m_monster.Type.Tier - 1 , 0);
		MonsterSubtype monsterSubType = MonstersDatabase.Instance.GetSubtype(m_monster.Subtype.Subtype, m_monster.Subtype.Level);

		if (monsterType == null || monsterSubType == null) {
			return;
		}

		float damage = monsterType.DamageMultiplier * monsterSubType.Damage;
		OldDamageValueText.text = LocalizationUtils.FormatNumber(damage, "n0");

		float armor = monsterType.ArmourDamageInverseMultiplier * monsterSubType.Armour;
		OldArmourValueText.text = LocalizationUtils.FormatNumber(armor, "n0");

		// Example: a multiplier of 1.5 and a base critical of 0.1 give 15, which is shown in the
		// "n" format followed by "%".
		float critical = monsterType.CriticalChanceMultiplier * monsterSubType.Critical * 100;
		OldCriticalValueText.text = LocalizationUtils.FormatNumber(critical, "n") + "%";

		float health = monsterType.HealthMultiplier * monsterSubType.Health;
		OldHealthValueText.text = LocalizationUtils.FormatNumber(health, "n0");
	}

	private void SetupNewStats() {
		float damage = m_monster.Type.DamageMultiplier * m_monster.Subtype.Damage;
		NewDamageValueText.text = LocalizationUtils.FormatNumber(damage, "n0");

		float armor = m_monster.Type.ArmourDamageInverseMultiplier * m_monster.Subtype.Armour;
		NewArmourValueText.text = LocalizationUtils.FormatNumber(armor, "n0");

		float critical = m_monster.Type.CriticalChanceMultiplier * m_monster.Subtype.Critical * 100;
		NewCriticalValueText.text = LocalizationUtils.FormatNumber(critical, "n") + "%";

		// New health uses MaxHealth from the definition, rather than the multiplier product used
		// for old health.
		NewHealthValueText.text = LocalizationUtils.FormatNumber(m_monster.MaxHealth, "n0");
	}

	private void SetupTierStars() {
		// Each star receives the whole monster definition and works out its own display from it.
		Stars.ForEach(delegate (UITierStar star) {
			star.Init(m_monster);
		});
	}
}
