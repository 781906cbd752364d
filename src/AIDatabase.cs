using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The computer opponent's tuning data. Each lookup returns null when the table has no row for it.
/// </summary>
public class AIDatabase : ScriptableObject
{
	public List<AI.Definition> BestAttacker = new List<AI.Definition>();
	public List<AI.Definition> BestTarget = new List<AI.Definition>();
	public List<AI.DamageValueDefinition> DamageValues = new List<AI.DamageValueDefinition>();
	public List<AI.ChargeValueDefinition> ChargeValues = new List<AI.ChargeValueDefinition>();
	public List<DefinitionSkill> BestSkillSelfTeam = new List<DefinitionSkill>();
	public List<DefinitionSkill> BestSkillEnemyTeam = new List<DefinitionSkill>();
	public List<SkillOrderDefinition> SkillOrders = new List<SkillOrderDefinition>();

	/// <summary>
	/// Casts the manifest's opponent asset, so that asset must be an AIDatabase.
	/// </summary>
	public static AIDatabase Instance { get { return (AIDatabase)GameManifest.Instance.Opponent; } }

	public AI.Definition GetDefinitionBestAttacker(AI.Class aiClass, AI.Difficulty difficulty)
	{
		// Find returns the first matching row, so a duplicate class and difficulty row further
		// down is never used.
		return BestAttacker.Find(d => d.Class == aiClass && d.Difficulty == difficulty);
	}

	public AI.Definition GetDefinitionBestTarget(AI.Class aiClass, AI.Difficulty difficulty)
	{
		return BestTarget.Find(d => d.Class == aiClass && d.Difficulty == difficulty);
	}

	/// <summary>
	/// Keyed by class only; damage values do not vary by difficulty.
	/// </summary>
	public AI.DamageValueDefinition GetDefitionDamageValue(AI.Class aiClass)
	{
		return DamageValues.Find(d => d.Class == aiClass);
	}

	public AI.ChargeValueDefinition GetDefitionChargeValue(AI.Class aiClass)
	{
		return ChargeValues.Find(d => d.Class == aiClass);
	}

	/// <summary>
	/// Rows for skills aimed at the AI's own team; the enemy-team table below is looked up the same
	/// way.
	/// </summary>
	public DefinitionSkill GetDefinitionBestSkillSelfTeam(AI.SkillType skillType, AI.Difficulty difficulty)
	{
		return BestSkillSelfTeam.Find(d => d.SkillType == skillType && d.Difficulty == difficulty);
	}

	public DefinitionSkill GetDefinitionBestSkillEnemyTeam(AI.SkillType skillType, AI.Difficulty difficulty)
	{
		return BestSkillEnemyTeam.Find(d => d.SkillType == skillType && d.Difficulty == difficulty);
	}

	public SkillOrderDefinition GetDefinitionSkillOrder(AI.SkillType skillType, AI.Difficulty difficulty)
	{
		return SkillOrders.Find(d => d.SkillType == skillType && d.Difficulty == difficulty);
	}
}
