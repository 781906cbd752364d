/*
 * Inspector-set lists of locator groups for placing battle monsters, one set per screen
 * orientation.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterBattlePositions : MonoBehaviour
{
	[System.Serializable]
	public class Positions
	{
		public List<GameObject> Locators = new List<GameObject>();
	}

	public List<Positions> PortraitPositions;

    public List<Positions> LandscapePositions;
}
