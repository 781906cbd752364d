/*
 * Focus calls Defocus(false) on every player monster, then every opponent monster, all in one
 * frame, since the coroutine ends without waiting.
 */
using System.Collections;
using System.Collections.Generic;

public class FocusMonstersEffect
{
	public IEnumerable<Monster> Monsters(Battle battle)
	{
		for (int i=0; i<battle.PlayerMonsters.Count; i++)
		{
			Monster monster = battle.PlayerMonsters[i];
			yield return monster;
		}

		for (int i=0; i<battle.OpponentMonsters.Count; i++)
		{
			Monster monster = battle.OpponentMonsters[i];
			yield return monster;
		}
	}

	public IEnumerator Focus(Battle battle)
    {
		foreach (Monster monster in Monsters(battle))
		{
			monster.Defocus(false);
		}

		yield break;
    }
}
