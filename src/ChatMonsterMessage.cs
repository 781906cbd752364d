/*
 * A chat message that carries a monster as id, tier and level, stored under short keys in the
 * message's raw dictionary. The dictionary constructor reads those keys back, and GetJson adds
 * them to the base serialization. MonsterDefinition rebuilds a full definition from them through
 * the monster factory each time it is read.
 */
using System.Collections.Generic;
using System;
using Definitions;

public class ChatMonsterMessage : ChatMessage {
    public const string KeyMonsterId = "mi";
    public const string KeyMonsterTier = "mt";
    public const string KeyMonsterLevel = "ml";

    public string MonsterId;
    public int MonsterTier;
    public int MonsterLevel;
    public int MonsterShardCount;

    /// <summary>
    /// Without a definition, MonsterId stays null and tier and level stay 0.
    /// </summary>
    public ChatMonsterMessage(string userName, MonsterDefinition monsterDefinition = null) : base(0, userName, null, 0) {
        if(monsterDefinition != null) {
            MonsterId = monsterDefinition.MonsterIdentifier;
            MonsterTier = monsterDefinition.Type.Tier;
            MonsterLevel = monsterDefinition.Subtype.Level;
        }
    }

    public ChatMonsterMessage(Dictionary<string, object> rawdata) : base(rawdata) {
        // The dictionary indexer throws if any of the three keys is absent.
        MonsterId = Convert.ToString(rawdata[KeyMonsterId]);
        MonsterTier = Convert.ToInt32(rawdata[KeyMonsterTier]);
        MonsterLevel = Convert.ToInt32(rawdata[KeyMonsterLevel]);
        
    }

    public MonsterDefinition MonsterDefinition {
        get {
            // MonsterShardCount is neither read nor written by this class, so on a deserialized
            // message it is 0 here. Each read returns a new instance.
            MonsterDefinition monster = MonsterFactory.CreateMonsterDefinition(MonsterId, MonsterTier, MonsterLevel, MonsterShardCount);
            return monster;
        }
    }

    public override Dictionary<string, object> GetJson() {
        Dictionary<string, object> rawdata = base.GetJson();
        
        rawdata[KeyMonsterId] = MonsterId;
        rawdata[KeyMonsterTier] = MonsterTier;
        rawdata[KeyMonsterLevel] = MonsterLevel;
        return rawdata;
    }
}
