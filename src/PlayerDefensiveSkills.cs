/*
 * At turn end, calls TurnEnded on the defensive skill of each opponent monster in the battle that
 * has one.
 */
using System.Collections;
using UnityEngine;

public class PlayerDefensiveSkills : MonoBehaviour
{

	[SerializeField]
	private Player m_player;

	public IEnumerator TurnEnded()
	{
		Battle battle = SceneSingleton<Battle>.Instance;

		for (int i = 0; i < battle.OpponentMonsters.Count; ++i)
		{
			Monster monster = battle.OpponentMonsters[i];

			if ((bool)monster.DefenseSkill)
			{
				monster.DefenseSkill.TurnEnded();
			}
		}

		yield break;
	}
}
