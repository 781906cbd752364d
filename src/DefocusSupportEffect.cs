/*
 * Lists every player and opponent monster except the attacker and the target; Defocus calls
 * Defocus(true) on each, then waits 0.167 seconds. Monsters is lazy, so the lists are read while
 * Defocus iterates.
 */
using System.Collections;
using System.Collections.Generic;

public class DefocusSupportEffect
{
	public IEnumerable<Monster> Monsters(Battle battle, Monster attacker, Monster target)
	{
		for (int i=0; i<battle.PlayerMonsters.Count; i++)
		{
			Monster monster = battle.PlayerMonsters[i];
			if (attacker != monster && target != monster)
			{
				yield return monster;
			}
		}

		for (int i=0; i<battle.OpponentMonsters.Count; i++)
		{
			Monster monster = battle.OpponentMonsters[i];
			if (attacker != monster && target != monster)
			{
				yield return monster;
			}
		}
	}

    public IEnumerator Defocus(Battle battle, Monster attacker, Monster target)
    {
		foreach (Monster monster in Monsters(battle, attacker, target))
		{
			monster.Defocus(true);
		}

		yield return new UnityEngine.WaitForSeconds(0.167f);
    }
}
