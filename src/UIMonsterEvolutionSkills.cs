/*
 * Shows the name, description and icon of a monster's skill. The skill record is looked up for the
 * monster and then branches on its SkillType string, ACTIVE, PASSIVE or BOARD, to fetch the
 * matching definition. The name key is the definition's LocalizationId, and the description key is
 * that id followed by "_DESC". When no record exists or the type matches none of the three, the
 * texts and icon keep whatever an earlier call set.
 */
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class UIMonsterEvolutionSkills : MonoBehaviour {
	public Text SkillName;
	public Text SkillDesc;
	public SpriteResourceLoader Icon;

	private MonsterDefinition m_monster;

	public void SetMonster(MonsterDefinition definition) {
		m_monster = definition;
		MonstersDatabase monstersDatabase = MonstersDatabase.Instance;
		MonsterSkillDefinition monsterSkillDefinition = monstersDatabase.GetMonsterSkillDefinition(definition);

		// The logged record goes through string concatenation, so a null record logs as an empty
		// value.
		Log.Debug ("UIMonsterEvolutionSkills - SetMonster() MonsterSkill: " + monsterSkillDefinition);

		if (monsterSkillDefinition == null) {
			return;
		}
		else if (monsterSkillDefinition.SkillType == "ACTIVE") {
			ActivatedSkillDefinition activedSkillDefinition = monstersDatabase.GetActivatedSkill(monsterSkillDefinition.Skill);
			SkillName.text = Singleton<Localization>.Instance.Translate(activedSkillDefinition.LocalizationId);
			// Example: a LocalizationId of ID becomes the key ID_DESC.
			SkillDesc.text = Singleton<Localization>.Instance.Translate(string.Format("{0}_DESC", activedSkillDefinition.LocalizationId));
			SpriteResource iconSkillResource = Singleton<MonsterFactory>.Instance.Icons.TryGetIconSkills(activedSkillDefinition);
			Icon.Resource = iconSkillResource;
		}
		else if (monsterSkillDefinition.SkillType == "PASSIVE") {
			PassiveSkillDefinition passiveSkillDefinition = monstersDatabase.GetPassiveSkill(monsterSkillDefinition.Skill);
			SkillName.text = Singleton<Localization>.Instance.Translate(passiveSkillDefinition.LocalizationId);
			SkillDesc.text = Singleton<Localization>.Instance.Translate(string.Format("{0}_DESC", passiveSkillDefinition.LocalizationId));
			// The passive icon is looked up and assigned to Icon.
			SpriteResource iconSkillResource = Singleton<MonsterFactory>.Instance.Icons.TryGetIconSkills(passiveSkillDefinition);
			Icon.Resource = iconSkillResource;
		}
		else if (monsterSkillDefinition.SkillType == "BOARD") {
			BoardSkillDefinition boardSkillDefinition = monstersDatabase.GetBoardSkill(monsterSkillDefinition.Skill);
			SkillName.text = Singleton<Localization>.Instance.Translate(boardSkillDefinition.LocalizationId);
			SkillDesc.text = Singleton<Localization>.Instance.Translate(string.Format("{0}_DESC", boardSkillDefinition.LocalizationId));
			// Board skills pass null to the icon lookup instead of their definition.
			SpriteResource iconSkillResource = Singleton<MonsterFactory>.Instance.Icons.TryGetIconSkills(null);
			Icon.Resource = iconSkillResource;
		}
	}
}
