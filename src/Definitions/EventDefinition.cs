/*
 * Serializable record for a daily or weekly event, tied to one map area through CityDefinition.
 */
using UnityEngine;
using MelriLor.Core;
using System;
using Definitions;

namespace Definitions
{
    [Serializable]
    public class EventDefinition
    {
        public enum EventType
        {
            Daily,
            Weekly
        }
        
        public string Identifier;
        public EventType Type;
        public MapAreaDefinition CityDefinition;
    }
}
