/*
 * Holds a monster's level, experience and progress toward its next level; BuildFrom fills it from
 * a monster definition, and the copy constructor copies all five values.
 */
using UnityEngine;

public class MonsterLevelInfo
{
    public MonsterLevelInfo()
	{
	}
	/// <summary>
	/// Copy Constructor
	/// </summary>
	/// <param name="info">Info.</param>
	public MonsterLevelInfo(MonsterLevelInfo info)
	{
		this.Level = info.Level;
		this.Capped = info.Capped;
		this.Experience = info.Experience;
		this.ExperienceRatio = info.ExperienceRatio;
		this.VisuallyChanged = info.VisuallyChanged;
	}

	public int Level {
		get;
		set;
	}

	public bool Capped {
		get;
		set;
	}

	public int Experience {
		get;
		set;
	}

	public float ExperienceRatio {
		get;
		set;
	}

	public bool VisuallyChanged {
		get;
		set;
	}

	#region Utility Methods

	public MonsterLevelInfo BuildFrom(Definitions.MonsterDefinition monster)
	{
		Level = monster.Subtype.Level;
		
		Experience = monster.Exp;
		
		
		Definitions.MonsterLeveling leveling = Definitions.MonstersDatabase.Instance.GetLeveling("DEFAULT", monster.Subtype.Level);
		
		// The ratio is experience over XPRequired from the DEFAULT leveling for the current level,
		// clamped to 0..1. For example, 150 of 100 gives 1 and Capped true, and 40 of 100 gives
		// 0.4 and Capped false.
		ExperienceRatio = Mathf.Clamp((float)monster.Exp / (float)leveling.XPRequired, 0f, 1.0f);
		VisuallyChanged = false;

		if (monster.Exp >= leveling.XPRequired)
		{
			Capped = true;
		} else
		{
			Capped = false;
		}
		return this;
	}

	#endregion
}
