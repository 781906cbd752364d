/*
 * Window state whose context, NewMonsterContext, carries a monster definition and a summoned flag.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/New Monster")]
public class NewMonsterStateBehaviour : ContextualWindowStateBehaviour<NewMonsterContext> { }

public class NewMonsterContext
{
	/// <summary>
	/// Summoned is false unless the caller passes it.
	/// </summary>
	public NewMonsterContext(Definitions.MonsterDefinition monster, bool summoned = false)
	{
		Monster = monster;
		Summoned = summoned;
	}

	public Definitions.MonsterDefinition Monster { get; set; }
	public bool Summoned { get; set; }
}
