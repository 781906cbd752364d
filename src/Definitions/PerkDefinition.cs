/*
 * Serializable perk row: a type and level, an ElementTarget for each of five alliance colours, a
 * value with its description value, and an optional skill id.
 */
using System;
using Definitions;

namespace Definitions
{
[Serializable]
public class PerkDefinition
{
    public string PerkID = null;
    public string PerkType = null;
    public int Level = 0;
    public ElementTarget BlueAlliance;
    public ElementTarget GreenAlliance;
    public ElementTarget RedAlliance;
    public ElementTarget YellowAlliance;
    public ElementTarget PurpleAlliance;
    public float Value = 0f;
    public float ValueDesc = 0f;
    public string SkillID = null;

    public PerkDefinition()
    {
    }
}
}
