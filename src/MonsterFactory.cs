/*
 * Builds monster definitions from a shared monster database and attaches each one's manifest
 * payload. The Load coroutine must finish first: it loads the game manifest, takes its database,
 * retains the skill icon resource and then sets a static loaded flag. Each Create method asks the
 * database's GetDefinition for an identifier, tier, shards and level, then fills Payload through
 * GetMonsterPayload, which returns null until that flag is set. The variants differ in where the
 * identifier comes from: a random pick, an explicit value, a spawn entry, a server record or an
 * element filter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MonsterFactory : MelriLor.Core.Singleton<MonsterFactory>
{
    private Definitions.MonstersDatabase m_monstersDatabase;
    private SkillBehaviourIcons m_skillIcons;

    /// <summary>
    /// Static, so it is shared by every instance; once the first Load completes, later Load calls
    /// skip straight to the end.
    /// </summary>
    private static bool m_loaded;
    public Definitions.MonstersDatabase MonstersData { get { return m_monstersDatabase; } }

    public SkillBehaviourIcons Icons { get { return m_skillIcons; } }

    public static bool IsLoaded { get { return m_loaded; } }

	public IEnumerator Load()
	{
        if (!m_loaded)
        {
            // The manifest has to be loaded before its Database and skill icons are read below.
            yield return GameManifest.Load();

            m_monstersDatabase = (Definitions.MonstersDatabase)GameManifest.Instance.Database;

            // The icon resource is retained and awaited before the icons are stored, so Icons is
            // ready by the time the flag is set.
            yield return GameManifest.Instance.SkillIconsResource.Retain();
            m_skillIcons = GameManifest.Instance.SkillIcons;

            m_loaded = true;
        }
        yield break;
	}

	/// <summary>
	/// Returns null before Load has finished, and also when no manifest entry has a matching
	/// Identifier, because List.Find gives the default value when nothing matches.
	/// </summary>
	public static MonsterManifest GetMonsterPayload(string identifier)
	{
        if (!m_loaded)
        {
            return null;
        }
        return GameManifest.Instance.Monsters.Monsters.Find(m => m.Identifier == identifier);
	}

	public MonsterRequest CreateMonster(Definitions.MonsterDefinition definition)
	{
        return new MonsterRequest
	           {
	               Definition = definition,
	               Health = definition.Health
	           };
	}

    public static Definitions.MonsterDefinition CreateDefaultMonsterDefinition(int tier, int level, Player.Type player)
    {
        Definitions.MonstersDatabase db = MonsterFactory.Instance.MonstersData;
        
        var validDefinitions = new List<Definitions.MonsterDefinition>();
        // Each description is tried at the requested tier and level with zero shards, and a null
        // result from the database skips that description.
        foreach (var descr in db.MonsterDescriptions)
        {
           var definition = db.GetDefinition(descr.Identifier, tier, 0, level);
           if (definition != null)
           {
               definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);
               definition.Player = player;
               validDefinitions.Add(definition); 
           }
        }
        
        // Definitions with no matching manifest entry are dropped, so the returned definition has
        // a Payload.
        validDefinitions.RemoveAll(d => d.Payload == null);
        // Integer Random.Range excludes its upper bound, so with three candidates the index is 0,
        // 1 or 2.
        var index = UnityEngine.Random.Range(0, validDefinitions.Count);
        var result = validDefinitions[index];
        
        return result;
    }

    public static Definitions.MonsterDefinition CreateMonsterDefinition(string identifier, int tier, int shards, int level)
	{
		Definitions.MonstersDatabase db = MonsterFactory.Instance.MonstersData;
		var definition = db.GetDefinition(identifier, tier, shards, level);
		definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);
		
		return definition;
	}

	public static Definitions.MonsterDefinition CreateMonsterDefinition(Definitions.MonsterSpawnDefinition spawnDefinition)
	{
        Definitions.MonstersDatabase db = MonsterFactory.Instance.MonstersData;
		var definition = db.GetDefinition(spawnDefinition.Identifier, spawnDefinition.Tier, 0, spawnDefinition.Level);
		definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);

		definition.Artefact = db.GetArtefact(spawnDefinition.ArtefactId);
		
		return definition;
	}

    public static Definitions.MonsterDefinition CreateMonsterDefinitionByMasterLevelOffset(Definitions.MonsterSpawnDefinition spawnDefinition, int masterLevel)
    {
        Definitions.MonstersDatabase db = MonsterFactory.Instance.MonstersData;
        // The spawn Level acts as an offset on masterLevel, and the sum is clamped to 1..99: a
        // master level of 98 with offset 5 gives 99, and 2 with offset -4 gives 1.
        var definition = db.GetDefinition(spawnDefinition.Identifier, spawnDefinition.Tier, 0, Mathf.Clamp(masterLevel + spawnDefinition.Level, 1, 99));
        definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);

        definition.Artefact = db.GetArtefact(spawnDefinition.ArtefactId);

        return definition;
    }

    /// <summary>
    /// Tier, shards and level come from the server record, and the record's own id, health, exp,
    /// raid flags and cap values then overwrite what the lookup returned.
    /// </summary>
    public static Definitions.MonsterDefinition CreateMonsterDefinition(MM.Online.ServerMonster monster)
    {
        var db = MonsterFactory.Instance.MonstersData;
        var definition = db.GetDefinition(monster.Type, (int)monster.Tier, (int)monster.Shards, (int)monster.Level);

        definition.Identifier = (int)monster.Id;
        definition.Health = (int)monster.Health;
        definition.HealthLastSyncTime = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(monster.EpochTime);
        definition.Exp = (int)monster.Exp;
        definition.Shards = (int)monster.Shards;
        definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);
        definition.IsRaidDefender = monster.IsDefending;
        definition.IsRaidAttacker = monster.IsAttacking;
        definition.LevelCapped = monster.LevelCapped;
        definition.UncappedLevel = monster.UncappedLevel;

        // A training time of zero or less means no training is running, and it is stored as
        // DateTime.MinValue.
        if (monster.TrainingTimeEpoch > 0)
        {
            definition.TrainingFinishTime = MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(monster.TrainingTimeEpoch);
        }
        else
        {
            definition.TrainingFinishTime = DateTime.MinValue;
        }

        definition.SkillPreference = monster.SkillPreference;

        definition.Artefact = Definitions.MonstersDatabase.Instance.GetArtefact(monster.ArtefactDefinitionID);

        return definition;
    }

    /// <summary>
    /// Makes a monster of a specific tier and level but with the pick of monsters limited to an element
    /// </summary>
    public static Definitions.MonsterDefinition CreateDefaultMonsterDefinitionByElement(int tier, int level,Element element)
    {
        var db = MonsterFactory.Instance.MonstersData;
       
        // Only descriptions with a matching element identifier are candidates; unlike
        // CreateDefaultMonsterDefinition, this pick is not filtered for a payload and Player is
        // left unset.
        var validDefinitions = db.MonsterDescriptions.FindAll(a => 
                    a.Element.Identifier == element.Identifier);
        
        var definition = db.GetDefinition(validDefinitions[UnityEngine.Random.Range(0, validDefinitions.Count)].Identifier, tier, 0, level);
        definition.Payload = GetMonsterPayload(definition.MonsterIdentifier);
        
        return definition;
    }
}
