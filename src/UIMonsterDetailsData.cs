/*
 * Carries a monster definition and the display flags the details panels read for it; the flags can
 * be set only through the constructor, while Monster stays writable.
 */
using Definitions;

public struct UIMonsterDetailsData
{
	public UIMonsterDetailsData(MonsterDefinition monster, bool showButtons, bool isDebug, bool canChangeSkills, bool playerMonster)
	{
		Monster = monster;
		ShowButtons = showButtons;
		IsDebug = isDebug;
		CanChangeSkills = canChangeSkills;
		IsPlayerMonster = playerMonster;
	}

	public MonsterDefinition Monster { get; set; }
	public bool ShowButtons { get; private set; }
	public bool IsDebug { get; private set; }
	public bool CanChangeSkills { get; private set; }
	public bool IsPlayerMonster { get; private set; }
}
