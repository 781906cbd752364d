/*
 * Serializable plain data record for one A/B test entry. The test's kind is held as a string in
 * TestType, next to a nested Type enum with three values.
 */
using MelriLor.Core;
using System;
using System.Collections.Generic;

namespace Definitions
{
    [Serializable]
    public class ABTestDefinition
    {
        public enum Type
        {
            State,
            Csv,
            ScreenTransition
        }

        public string Identifier;
        public bool IsControl;
        public bool IsActive;
        public string TestType;
        public string Affects;
        public string Group;
        public string UseInstead;
        public List<int> PrimeNumbes;
    }
}
