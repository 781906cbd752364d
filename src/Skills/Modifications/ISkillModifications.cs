/*
 * Contract for a skill's modifications: create one per Monster, apply to all or one target, remove
 * them (optionally forced), and report turn completion.
 */
using UnityEngine;

namespace Skills.Modifications
{
    public interface ISkillModifications
    {
        bool HasModifications { get; }

        SkillModification Create(Monster target);

        void Apply();
        
        void Apply(Monster target);

        void Remove(bool force);

        bool RemoveModification(SkillModification modification);

        bool TurnCompleted();
    }
}
