/*
 * Holds one alliance's ranking entry as parsed from a server data tree. CreateFromDataTree reads
 * each field by its snake_case key through Helpers.TryGetTypedValue and builds the object in a
 * single initializer. The object has no behaviour beyond that parse.
 */
using System.Collections.Generic;
using MM.Online.Models;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
    public class ServerAllianceRank
    {
        public long AllianceId { set; get; }
        public int Rank { set; get; }
        public long Score { set; get; }
        public FactionType AllianceFactionType { set; get; }
        public int AllianceLevel { set; get; }
        public string AllianceName { set; get; }
        public int League { set; get; }
        
        public static ServerAllianceRank CreateFromDataTree(IDictionary<string, object> dataTree)
        {
            long allianceId;
            
            // The bool result of every lookup is discarded, so a missing or mistyped key is never
            // reported. The field simply takes whatever the helper assigned to the out argument.
            Helpers.TryGetTypedValue(dataTree, "alliance_id", out allianceId);
            
            int rank;
            
            Helpers.TryGetTypedValue(dataTree, "rank", out rank);
            
            long score;
            
            Helpers.TryGetTypedValue(dataTree, "score", out score);

            int factionType;
            
            Helpers.TryGetTypedValue(dataTree, "faction_type", out factionType);
            
            int allianceLevel;
            
            Helpers.TryGetTypedValue(dataTree, "alliance_level", out allianceLevel);
            
            string allianceName;

            Helpers.TryGetTypedValue(dataTree, "alliance_name", out allianceName);
            
            int league;

            Helpers.TryGetTypedValue( dataTree, "league", out league );
            
            // faction_type is read as an int and cast to FactionType. C# enum casts accept any
            // integer, so a value with no named member is kept as that bare number.
            return new ServerAllianceRank
            {
                AllianceId = allianceId,
                Rank = rank,
                Score = score,
                AllianceFactionType = ( FactionType )factionType,
                AllianceLevel = allianceLevel,
                AllianceName = allianceName,
                League = league
            };
        }
    }
}
