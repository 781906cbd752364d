/*
 * Holds the response and model types for battle and raid results. RaidOpponent.Create and
 * RaidOpponentsResult.Create parse server data trees that use short keys, while the other classes
 * are plain containers whose fields are filled elsewhere. Each response type passes null to its
 * ServerResponse base.
 */
using System.Collections.Generic;
using System.Linq;
using MM.Online.Models;
using MelriLor.FenbeLio;

namespace MM.Online
{
    public class WaveCompleteResult : ServerResponse
    {
        public string status;
        
        public List< ServerMonster > UpdatedMonsters = new List<ServerMonster>();

        public WaveCompleteResult() : base(null) { }
    }

    /// <summary>
    /// Defeated, DefeatedBy, Scouted and VIP have private setters, so only Create assigns them.
    /// </summary>
    public class RaidOpponent
    {
        public long Id;
        public bool Defeated { get; private set; }
        public List<ServerMonster> Monsters = new List<ServerMonster>();
        public int BattlingUserId;
        public int Level;
        public string Alias;
        public string DefeatedBy { get; private set; }
        public bool Scouted { get; private set; }
        public bool VIP { get; private set; }

        /// <summary>
        /// Any missing key leaves its variable at its default, so id and level become 0 and alias
        /// becomes null.
        /// </summary>
        public static RaidOpponent Create(IDictionary<string, object> data)
        {
            List<ServerMonster> monsters = new List<ServerMonster>();

            long id;
            data.TryGetTypedValue("id", out id);
            
            List<object> rawMonsterList;
            data.TryGetTypedValue("m", out rawMonsterList);

            int level;
            data.TryGetTypedValue("l", out level);
            
            string alias;
            data.TryGetTypedValue("a", out alias);
            
            int battlingUserId;
            data.TryGetTypedValue("bt", out battlingUserId);

            int defeated;
            data.TryGetTypedValue("d", out defeated);

            string defeatedBy;
            data.TryGetTypedValue("db", out defeatedBy);

            bool scouted;
            data.TryGetTypedValue("sc", out scouted);

            bool vip;
            data.TryGetTypedValue("vip", out vip);

            foreach (object rawMonsterData in rawMonsterList)
            {
                monsters.Add(ServerMonster.CreateFromDataTree(rawMonsterData as Dictionary<string, object>));
            }
            // Monsters are sorted ascending by DefenseOrder, so orders 3, 1, 2 come out as 1, 2,
            // 3.
            return new RaidOpponent()
            {
                Id = id,
                Monsters = monsters.OrderBy(m=>m.DefenseOrder).ToList(),
                BattlingUserId = battlingUserId,
                Level = level,
                Alias = alias,
                Defeated = defeated == 1 ? true : false,
                DefeatedBy = defeatedBy,
                Scouted = scouted,
                VIP = vip,
            };
        }
    }

    public class RaidOpponentsResult : ServerResponse
    {
        public List<RaidOpponent> Opponents = new List<RaidOpponent>();

        public RaidOpponentsResult() : base(null) { }

        /// <summary>
        /// Opponents are read from the "o" list in order; a missing key gives an empty opponent
        /// list.
        /// </summary>
        public static RaidOpponentsResult Create(IDictionary<string, object> data)
        {
            List<RaidOpponent> opponents = new List<RaidOpponent>();

            List<object> rawMonsterList;
            if (data.TryGetTypedValue("o", out rawMonsterList))
            {
                for (int i = 0; i < rawMonsterList.Count; i++)
                {
                    opponents.Add(RaidOpponent.Create(rawMonsterList[i] as Dictionary<string, object>));
                }
            }

            return new RaidOpponentsResult() { Opponents = opponents };
        }
    }

    public class BattleFindResult : ServerResponse
    {
        public BattleFindResult() : base(null) { }
        public ServerAlliance DefenderAlliance;
        public long RawArc;
        public RaidBattlePhase Phase;
    }
    
    public class CaptureResult : ServerResponse
    {
        public long Shards;
        public ServerMonster Monster;
        public ServerArtefact Artefact;
        public CaptureResult() : base(null) { }
    }

    public class RaidAttackOpponent : ServerResponse
    {
        public RaidAttackOpponent() : base(null) { }

        public long BattleEndTime { get; set; }
    }

    public class RaidAttackAlliance : ServerResponse
    {
        public RaidAttackAlliance() : base(null) { }

        public AllianceRaidAttackReport Report { get; set; }
    }

    public class ReviveRetryResult : ServerResponse
    {
        public ReviveRetryResult() : base(null) { }
    }
}
