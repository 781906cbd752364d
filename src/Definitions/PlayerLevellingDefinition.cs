/*
 * Serializable row giving a player level its XP and feature mask.
 */
using System;
using Definitions;

namespace Definitions
{
[Serializable]
public class PlayerLevellingDefinition
{
	public int Level;
	public int XP;
	public int FeatureMask;
}
}
