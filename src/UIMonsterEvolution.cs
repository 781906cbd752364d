/*
 * Header for the evolution screen. SetMonster passes the definition to the stats and skills
 * panels, then sets the localized name and the portrait.
 */
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.Core;

public class UIMonsterEvolution : MonoBehaviour {
	public Text 					MonsterName;
	public GameObjectResourceLoader Portrait;
	public 	UIMonsterEvolutionStats EvoStats;
	public 	UIMonsterEvolutionSkills EvoSkills;

	private const string EvoUpgradeAnimId = "EvoNormal";
	private MonsterDefinition 		m_monster;
	
	public void SetMonster(MonsterDefinition definition)
	{
		m_monster = definition;
		EvoStats.SetMonster(definition);
		EvoSkills.SetMonster(definition);
		MonsterName.text = definition.LocalizedName;
		// The portrait always comes from the first TierGraphics entry, whatever the monster's
		// tier, so that list must not be empty.
		Portrait.Resource = definition.Payload.TierGraphics[0].GachaPortrait;
	}
}
