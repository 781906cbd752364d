/*
 * An asset pairing a skill's string key with its icon type.
 */
using UnityEngine;

public class SkillDefinition : ScriptableObject
{
    public string Identifier;
    public SkillIconType IconIdentifier;
}
