/*
 * A skill exposes its behaviour list, a bool-returning Activate, and TurnCast.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Skills
{
    public interface ISkill
    {
        List<SkillBehaviour> SkillBehaviours { get; }

        bool Activate();

        void TurnCast();
    }
}
