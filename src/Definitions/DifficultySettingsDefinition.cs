/*
 * Serializable record pairing a map difficulty with the master level it requires.
 */
using UnityEngine;
using MelriLor.Core;
using Definitions;
using MM.Online.Models;
using System;

namespace Definitions
{
    [Serializable]
    public class DifficultySettingsDefinition
    {
        public MapDifficulty Difficulty;
        public int RequiredMasterLevel;
    }
}
