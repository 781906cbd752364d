/*
 * Serializable monster and board setups for a debug battle. MonsterLoadout copies the identifier,
 * tier, level, skill preference and optional artefact id from a monster definition. A DebugLoadout
 * asset holds a layout plus separate opponent and player lists.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MonsterLoadout
{
	public string Identifier;
	public int Tier;
	public int Level;
	public int SkillPreference;
	public string ArtefactId;

	public MonsterLoadout(Definitions.MonsterDefinition definition)
	{
		Identifier = definition.MonsterIdentifier;
		Tier = definition.Type.Tier;
		Level = definition.Subtype.Level;
		SkillPreference = definition.SkillPreference;
		// Without an artefact, ArtefactId keeps its default value.
		if (definition.Artefact != null)
		{
			ArtefactId = definition.Artefact.Identifier;
		}
	}
}

public class DebugLoadout : ScriptableObject
{
	public BoardLayout Layout;
	public List<MonsterLoadout> OpponentMonsters = new List<MonsterLoadout>();
	public List<MonsterLoadout> PlayerMonsters = new List<MonsterLoadout>();

	public void SetLayout(BoardLayout layout)
	{
		Layout = layout;
	}

	public void AddOpponentMonster(Definitions.MonsterDefinition definition)
	{
		AddMonster(definition, ref OpponentMonsters);
	}

	public void AddPlayerMonster(Definitions.MonsterDefinition definition)
	{
		AddMonster(definition, ref PlayerMonsters);
	}

	private void RemoveMonster(Definitions.MonsterDefinition definition,
		ref List<MonsterLoadout> monsters)
	{
		// Only the first loadout with a matching identifier is removed.
		var index = monsters.FindIndex(
			m => m.Identifier == definition.MonsterIdentifier);
		monsters.RemoveAt(index);
	}

	private void AddMonster(Definitions.MonsterDefinition definition,
		ref List<MonsterLoadout> monsters)
	{
		// There is no duplicate check, so the same definition can appear several times in a list.
		monsters.Add(new MonsterLoadout(definition));
	}
}
