/*
 * Holds the opponent side of a battle wave: the monster definitions, the spawned monster objects
 * and a boss definition, with IsLoaded marking whether the objects are present. Unload destroys
 * the spawned objects and empties their list but keeps the definitions and the boss.
 */
using MM;
using MM.Online;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public partial class BattleWaveMonsters
{
	public List<Definitions.MonsterDefinition> OpponentMonsterDefinitions = new List<Definitions.MonsterDefinition>();
	public List<Monster>						OpponentMonsters			= new List<Monster>();
	public Definitions.MonsterDefinition		Boss;

	//-----------------------------------------------------------------------
	// Properties
	//-----------------------------------------------------------------------
	public bool IsLoaded { get; set; }

	//-----------------------------------------------------------------------
	// Methods
	//-----------------------------------------------------------------------
	public void Unload()
	{
		OpponentMonsters.ForEach( m => Object.Destroy( m.gameObject ) );
		OpponentMonsters.Clear();

		IsLoaded = false;
	}
}
