/*
 * Empty type passed to the context Construct overload; it carries no data.
 */
using UnityEngine;

public class SkillEffectContext
{
}
