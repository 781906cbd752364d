/*
 * Models a monster as the server sends it, parsed from a short-keyed data tree, and copies that
 * state onto a local MonsterDefinition. CreateFromDataTree requires nine keys and falls back to
 * defaults for the rest. CreateDefinition builds a definition through MonsterFactory and then
 * calls Sync. Sync refreshes health, experience, raid roles, training time, type lookups, raid
 * skills and the equipped artefact. Equality and hashing go by Id, and because the class derives
 * from EqualityComparer<ServerMonster>, an instance can also serve as the comparer for collections
 * of monsters.
 */
using System.Collections.Generic;

using MelriLor.Core;
using Definitions;

using FenbeLio = MelriLor.FenbeLio;

namespace MM.Online
{
	public class ServerMonster : EqualityComparer<ServerMonster>
	{
		public long Id { get; set; }
		public string Type { get; set; }
		public long Tier { get; set; }
		public long Shards { get; set; }
		public long Level { get; set; }
		public long UncappedLevel { get; set; }
		public long Health { get; set; }
        public long MaxHealth { get; set; }
        public long EpochTime { get; set; }
        public long HealedByTime { get; set; }
        public long Exp { get; set; }
		/// <summary>
		/// An order of 0 already counts as attacking; -1, the parse default when "ri" is absent,
		/// means not attacking.
		/// </summary>
		public bool IsAttacking					{ get { return AtackerOrder > -1; } }
		public bool IsDefending					{ get { return DefenseOrder > -1; } }
		public int AtackerOrder { get; set; }
		public int DefenseOrder { get; set; }
		public bool LevelCapped { get; set; }
		public bool InBattle { get; set; }
		public long TrainingTimeEpoch { get; set; }
        public long ArtefactIdentifier { get; set; }
        public string ArtefactDefinitionID { get; set; }
        public int SkillPreference { get; set; }

        public List<string> RaidSkillIdentifiers { get; set; }

		////////////////////////////////////////
		public static ServerMonster CreateFromDataTree(IDictionary<string, object> data)
		{
			long id;
			string type;
			long tier;
			long shards;
			long level;
			long uncappedLevel;
			long health;
            long maxHealth;
            long epochTime;
            long healedByTime;
            long exp;
			bool levelCapped;
			bool inBattle;
			int attackerOrder;
			int defenseOrder;
			long trainEpoch;
            long artefactIdentifier;
            string artefactDefinitionID;
            int skillPreference;
            List<string> raidSkills = new List<string>();

            // id, m, t, s, l, ul, h, ht and xp are required; if any is missing or of the wrong
            // type, the data is logged as JSON and null is returned.
            if ( FenbeLio.Helpers.TryGetTypedValue<long>( data, "id", out id ) &&
				FenbeLio.Helpers.TryGetTypedValue<string>( data, "m", out type ) &&
				FenbeLio.Helpers.TryGetTypedValue<long>( data, "t", out tier ) &&
				FenbeLio.Helpers.TryGetTypedValue<long>( data, "s", out shards ) &&
				FenbeLio.Helpers.TryGetTypedValue<long>(data, "l", out level) &&
				FenbeLio.Helpers.TryGetTypedValue<long>(data, "ul", out uncappedLevel) &&
				FenbeLio.Helpers.TryGetTypedValue<long>(data, "h", out health) &&
                FenbeLio.Helpers.TryGetTypedValue<long>(data, "ht", out epochTime) &&
                FenbeLio.Helpers.TryGetTypedValue<long>(data, "xp", out exp))
            {
                FenbeLio.Helpers.TryGetTypedValue<int>(data, "sl", 0, out skillPreference);
                // The raid orders default to -1, so IsAttacking and IsDefending are false when
                // those keys are absent. The skill preference defaults to 0.
                FenbeLio.Helpers.TryGetTypedValue<int>(data, "ri", -1, out attackerOrder);
                FenbeLio.Helpers.TryGetTypedValue<int>(data, "rd", -1, out defenseOrder);
				FenbeLio.Helpers.TryGetTypedValue<bool>(data, "lc", out levelCapped);
                FenbeLio.Helpers.TryGetTypedValue<long>(data, "tr", out trainEpoch);
                FenbeLio.Helpers.TryGetTypedValue<bool>(data, "bt", out inBattle);
                FenbeLio.Helpers.TryGetTypedValue<long>(data, "hts", out healedByTime);

                IList<object> raidSkillData;
                if(FenbeLio.Helpers.TryGetTypedValue<IList<object>>(data, "dsp", out raidSkillData))
                {
                    for (int i = 0; i < raidSkillData.Count; ++i)
                    {
                        // Entries that are not strings are added as null.
                        raidSkills.Add(raidSkillData[i] as string);
                    }
                }

                FenbeLio.Helpers.TryGetTypedValue<long>(data, "mh", out maxHealth);
                FenbeLio.Helpers.TryGetTypedValue<long>(data, "a", out artefactIdentifier);
                FenbeLio.Helpers.TryGetTypedValue<string>(data, "ad", out artefactDefinitionID);
                return new ServerMonster
				{
					Id = id,
					Type = type,
					Tier = tier,
					Shards = shards,
					Level = level,
					UncappedLevel = uncappedLevel,
					Health = health,
                    EpochTime = epochTime,
                    Exp = exp,
					AtackerOrder = attackerOrder,
					DefenseOrder = defenseOrder,
					LevelCapped = levelCapped,
					InBattle = inBattle,
					TrainingTimeEpoch = trainEpoch,
                    HealedByTime = healedByTime,
                    MaxHealth = maxHealth,
                    ArtefactIdentifier = artefactIdentifier,
                    ArtefactDefinitionID = artefactDefinitionID,
                    SkillPreference = skillPreference,
                    RaidSkillIdentifiers = raidSkills,
                };
			}

			Log.Error("Server Monster Error: {0}", JSON.Serialise(data, false, false));
			return null;
		}
        /// <summary>
        /// Id and Health are filled, raid orders are -1 and the raid skill list is empty; other
        /// fields keep their defaults.
        /// </summary>
        public static ServerMonster CreateFromDefinition(MonsterDefinition definition)
        {
            return new ServerMonster
            {
                Id = definition.Identifier,
                Health = definition.Health,
                AtackerOrder = -1,
                DefenseOrder = -1,
                RaidSkillIdentifiers = new List<string>(),
            };
        }

		/// <summary>
		/// Compares by Id only; all other fields may differ.
		/// </summary>
		public bool Equals(ServerMonster other)
		{
			return this.Id == other.Id;
		}

		public bool Equals(long id)
		{
			return this.Id == id;
		}

		// Helper Methods
		public bool CreateDefinition(out MonsterDefinition definition)
		{
			// Tier, Shards and Level are narrowed to int for the factory.
			definition = MonsterFactory.CreateMonsterDefinition( Type, (int)Tier, (int)Shards, (int)Level );
			// Sync compares this int with the long Id, so it returns true only when Id fits in an
			// int.
			definition.Identifier = (int)Id;

			return Sync( definition );
		}

		public bool Sync(MonsterDefinition definition)
		{
			// Returns false and changes nothing when the definition belongs to another monster.
			if( definition.Identifier == Id )
			{
				MonstersDatabase database = MonstersDatabase.Instance;

				definition.Identifier = (int) Id;
                definition.Health = (int) Health;
                // A MaxHealth of 0 or less leaves the definition's own maximum in place.
                if (MaxHealth > 0)
                {
                    definition.OverwriteMaxHealthFromServer((int)MaxHealth);
                }

				definition.HealthLastSyncTime = FenbeLio.Helpers.EpochTimeToUTCTime( EpochTime );
                definition.HealthMaxTime = FenbeLio.Helpers.EpochTimeToUTCTime(HealedByTime);
                definition.Exp = (int) Exp;
				definition.IsRaidDefender = IsDefending;
				definition.IsRaidAttacker = IsAttacking;
				definition.RaidAttackerOrder = AtackerOrder;
				definition.RaidDefenseOrder = DefenseOrder;
				definition.LevelCapped = LevelCapped;
				definition.UncappedLevel = UncappedLevel;
				definition.Shards = (int) Shards;
                definition.SkillPreference = SkillPreference;

                // Type comes from Tier and Shards, Evo from Tier and Subtype from Level. These
                // lookups are the only way those values reach the definition here.
                definition.Type = database.GetType( definition.Description.TypeIdentifier, (int) Tier, (int) Shards );
				definition.Subtype = database.GetSubtype( definition.Description.SubtypeIdentifier, (int) Level );
				definition.Evo = database.GetEvo( (int) Tier );

                // Raid Skills
                definition.PassiveRaidSkillDefinitions = new List<PassiveSkillDefinition>();
                SyncRaidSkills(definition);

                // Training Finish Time ( could be empty )
                if( TrainingTimeEpoch > 0 )
				{
					definition.TrainingFinishTime = FenbeLio.Helpers.EpochTimeToUTCTime( TrainingTimeEpoch );
				}
				else
				{
					// MinValue marks that no training is running when no positive training epoch
					// was sent.
					definition.TrainingFinishTime = System.DateTime.MinValue;
				}

                // Artefact: null when the player owns no artefact with this identifier.
                var artefactIdx = Singleton<PlayerState>.Instance.Artefacts.FindIndex(a => a.Identifier == ArtefactIdentifier);
                definition.Artefact = artefactIdx >= 0 ? Singleton<PlayerState>.Instance.Artefacts[artefactIdx].Definition : null;

				return true;
			}

			return false;
		}

        public void SyncRaidSkills(MonsterDefinition definition)
        {
            // Rebuilds the list from scratch; identifiers the database does not resolve to a
            // definition are dropped.
            definition.PassiveRaidSkillDefinitions.Clear();
            // Throws if RaidSkillIdentifiers is null.
            for(int i = 0; i < RaidSkillIdentifiers.Count; ++i)
            {
                string skillIdentifier = RaidSkillIdentifiers[i];
                PassiveSkillDefinition skillDef = MonstersDatabase.Instance.GetPassiveSkill(skillIdentifier);
                if(skillDef)
                {
                    definition.PassiveRaidSkillDefinitions.Add(skillDef);
                }
            }
        }

        /// <summary>
        /// Hashes by Id, matching both Equals overloads, so monsters with the same Id land in the
        /// same bucket of a hashed collection.
        /// </summary>
        public override int GetHashCode(ServerMonster monster)
		{
			return monster.Id.GetHashCode();
		}

		public override bool Equals(ServerMonster a, ServerMonster b)
		{
			return a.Id == b.Id;
		}

		/// <summary>
		/// Returns false for null and for any object that is not a ServerMonster.
		/// </summary>
		public override bool Equals(object obj)
		{
			ServerMonster other = obj as ServerMonster;
			return other != null && this.Id == other.Id;
		}
    }
}
