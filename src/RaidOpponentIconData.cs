/*
 * Asset that maps a monster to a generic icon prefab: a dead prefab for any monster with no health
 * left, otherwise one prefab for each element.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Raid Opponent Icon Data")]
public class RaidOpponentIconData : ScriptableObject
{
	public GameObject redMonsterPrefab;
	public GameObject blueMonsterPrefab;
	public GameObject greenMonsterPrefab;
	public GameObject lightMonsterPrefab;
	public GameObject darkMonsterPrefab;
	public GameObject deadMonsterPrefab;

	public GameObject GetPrefabForMonster(Definitions.MonsterDefinition monster)
	{
		// Health is checked first, so a dead monster gets the dead prefab whatever its element.
		if (monster.Health <= 0)
		{
			return deadMonsterPrefab;
		}

		switch (monster.Element.Identifier)
		{
			case Element.Type.Fire:
				return redMonsterPrefab;
			case Element.Type.Water:
				return blueMonsterPrefab;
			case Element.Type.Earth:
				return greenMonsterPrefab;
			case Element.Type.Light:
				return lightMonsterPrefab;
			case Element.Type.Dark:
				return darkMonsterPrefab;
		}
		// Elements not listed return null, and RaidOpponentEntry then skips the icon.
		return null;
	}
}
