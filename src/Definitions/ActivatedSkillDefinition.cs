/*
 * Activated skill data: localization and callout ids, a type that defaults to Swap, an optional
 * override and the behaviours it runs.
 */
using System.Collections.Generic;
using MelriLor.Core;

namespace Definitions
{
    public class ActivatedSkillDefinition : SkillDefinition
    {
        public enum ActivatedSkillType
        {
            Swap,
            Interrupt,
            Spell
        }

        public string LocalizationId;
        public string CalloutID;
        public ActivatedSkillType Type = ActivatedSkillType.Swap;
        public string Overrides = null;
        public List<SkillBehaviourDefinition> Behaviour = new List<SkillBehaviourDefinition>();

        /// <summary>
        /// Translated again on every read through the Localization singleton.
        /// </summary>
        public string LocalizedName { get { return Singleton<Localization>.Instance.Translate(LocalizationId); } }
    }
}
