using System;
using System.Collections.Generic;

using Definitions;
using MM.Online;

/// <summary>
/// The player's monsters, kept in step with the server's list; each kind of change raises its own
/// event.
/// </summary>
public class PlayerStateMonsters : List<MonsterDefinition>
{
	public Action<MonsterDefinition> MonsterAdded = (MonsterDefinition m) => {};
	public Action<MonsterDefinition> MonsterUpdated = (MonsterDefinition m) => {};
	public Action<MonsterDefinition> MonsterEvolved = (MonsterDefinition m) => {};
	public Action<MonsterDefinition> MonsterSummoned = (MonsterDefinition m) => {};
	public Action<MonsterDefinition> MonsterTraining = (MonsterDefinition m) => {};
	public Action<MonsterDefinition> MonsterTrainingFinished = (MonsterDefinition m) => {};

	public void OnServerMonsters( List<ServerMonster> serverMonsters )
	{
		for ( int i = 0; i < serverMonsters.Count; ++i )
		{
			OnServerMonster( serverMonsters[i] );
		}
	}

	/// <summary>
	/// A monster the player did not have before is added and raises MonsterSummoned as well as
	/// MonsterAdded.
	/// </summary>
	public void OnServerMonsterSummoned( ServerMonster serverMonster )
	{
		MonsterDefinition definition = OnServerMonster( serverMonster );
		if ( definition != null )
		{
			MonsterSummoned( definition );
		}
	}

	private MonsterDefinition OnServerMonster( ServerMonster serverMonster )
	{
		MonsterDefinition existing = Find( m => m.Identifier == serverMonster.Id );
		if ( existing == null )
		{
			if ( serverMonster.CreateDefinition( out existing ) )
			{
				Add( existing );
				MonsterAdded( existing );
			}
			return existing;
		}

		MonsterEvoDefinition oldEvo = existing.Evo;
		DateTime oldTraining = existing.TrainingFinishTime;
		serverMonster.Sync( existing );

		if ( existing.Evo != oldEvo )
		{
			MonsterEvolved( existing );
		}
		else if ( existing.TrainingFinishTime != oldTraining )
		{
			if ( existing.TrainingFinishTime == DateTime.MinValue )
			{
				MonsterTrainingFinished( existing );
			}
			else
			{
				MonsterTraining( existing );
			}
		}
		else
		{
			MonsterUpdated( existing );
		}
		return existing;
	}
}
