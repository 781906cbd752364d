/*
 * Serializable definition of one map node: its layout and background, either fixed battle waves or
 * parameters for random monsters, boss and minions, AI difficulty, capture chances and reward
 * identifiers. The display name falls back to Identifier when empty. Whether a node uses random
 * monsters is derived from BattleWaves rather than stored. Boss, BossMinions and
 * StarRewardIdentifiers start as empty objects rather than null.
 */
using MM.Online.Models;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Definitions
{
    [Serializable]
    public class MapNodeDefinition
    {
        public string Identifier;
        public int Number;
        public string Layout;
        public string BackgroundId;
        [SerializeField]
        private string m_localizedName;
        public int RandomRounds;
        public int RandomNumberMonsters;
        public int RandomMonstersTier;
        public int RandomMonstersLevel;
        public List<MonsterWaveDefinition> BattleWaves;

        public string LocalizedName
        { 
            // An empty or null stored name makes the getter return Identifier.
            get { return string.IsNullOrEmpty(m_localizedName) ? Identifier : m_localizedName; }
            set { m_localizedName = value; }
        }

        public enum ItemDropType
        {
            Monster,
            Artifact
        }

        public bool RandomMonsters
        {
            // True when BattleWaves is null or holds no waves, so a node with any wave defined
            // counts as non-random.
            get { return BattleWaves == null || BattleWaves.Count == 0; }
        }

        public string CleanupRewardIdentifier;
        
        public MonsterSpawnDefinition Boss = new MonsterSpawnDefinition();
        public List<MonsterSpawnDefinition> BossMinions = new List<MonsterSpawnDefinition>();
        public AI.Difficulty Difficulty;
        public string CaptureMonsterIdentifier;
        public int CaptureMonsterTier;
        public float CaptureMonsterFreeChance;
        public string CaptureArtefactIdentifier;
        public float CaptureArtefactFreeChance;
        public List<string> StarRewardIdentifiers = new List<string>();
    }
}
