/*
 * Turns a skill's definition into the set of modification collections it needs. Each enabled
 * effect adds one SkillModifications wrapper of the matching modification type; an effect counts
 * as enabled when it is a true flag, an affector reporting Valid, or a count above zero. Several
 * effects can apply at once, and a definition that enables none yields an empty list. Every
 * wrapper gets the same skill, and the list order follows the order of the checks below.
 */
using Definitions;
using System.Collections.Generic;

namespace Skills.Modifications
{
    public class ModificationsFactory
    {
        /// <summary>
        /// Only builds wrappers. No modification objects are created or applied here, because each
        /// wrapper makes them per target through Create.
        /// </summary>
        public static List<ISkillModifications> CreateModifications(SkillBehaviour skill)
        {
            var modifications = new List<ISkillModifications>();

            var definition = skill.Definition;
            if (definition.SkillClone)
            {
                modifications.Add(new SkillModifications<SkillCloneModification>(skill));
            }
            // Affector-based effects are included when their affector reports Valid; the rest
            // depend on a flag or on a positive count such as Cleave, Evade or DoubleStrike.
            if (definition.MaxHealthAffector.Valid)
            {
                modifications.Add(new SkillModifications<MaxHealthModification>(skill));
            }
            if (definition.CurrentHealthAffector.Valid)
            {
                modifications.Add(new SkillModifications<CurrentHealthModification>(skill));
            }
            if (definition.DamageAffector.Valid)
            {
                modifications.Add(new SkillModifications<DamageModification>(skill));
            }
            if (definition.CritAffector.Valid)
            {
                modifications.Add(new SkillModifications<CritModification>(skill));
            }
            if (definition.ArmourAffector.Valid)
            {
                modifications.Add(new SkillModifications<ArmourModification>(skill));
            }
            if (definition.SkillChargeAffector.Valid)
            {
                modifications.Add(new SkillModifications<SkillChargeModification>(skill));
            }
            if (definition.Silence)
            {
                modifications.Add(new SkillModifications<SilenceModification>(skill));
            }
            if (definition.Trap)
            {
                modifications.Add(new SkillModifications<TrappedModification>(skill));
            }
            if (definition.Taunt)
            {
                modifications.Add(new SkillModifications<TauntModification>(skill));
            }
            if (definition.Enrage)
            {
                modifications.Add(new SkillModifications<EnrageModification>(skill));
            }
            if (definition.Stealth)
            {
                modifications.Add(new SkillModifications<StealthModification>(skill));
            }
            if (definition.Shroud)
            {
                modifications.Add(new SkillModifications<ShroudedModification>(skill));
            }
            if (definition.Cleave > 0)
            {
                modifications.Add(new SkillModifications<CleaveModification>(skill));
            }
            // Evade and DoubleStrike use the same definition values their modifications read when
            // applied, so a zero value means no wrapper at all.
            if (definition.Evade > 0)
            {
                modifications.Add(new SkillModifications<EvadeModification>(skill));
            }
            if (definition.DoubleStrike > 0)
            {
                modifications.Add(new SkillModifications<DoubleStrikeModification>(skill));
            }
            if (definition.LifeLink)
            {
                modifications.Add(new SkillModifications<LifeLinkedModification>(skill));
            }
            if (definition.SpellImmune)
            {
                modifications.Add(new SkillModifications<SpellImmuneModification>(skill));
            }

            return modifications;
        }
    }
}
