/*
 * Inspector data for monster placement: tween slot groups per orientation, one set of per-action
 * tween targets and locators for each orientation, and an animator used as the cutout locator.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterBattlePositions2 : MonoBehaviour
{
	[System.Serializable]
	public class Positions
	{
		public List<AnimTweenTarget> Slots = new List<AnimTweenTarget>();
	}

	public List<Positions> PortraitPositions;

    public List<Positions> LandscapePositions;

	[System.Serializable]
	public class ActionPositions
	{
		public AnimTweenTarget Selected;
		public AnimTweenTarget Active;
		public AnimTweenTarget Holding;
		public AnimTweenTarget Attack;
		public AnimTweenTarget Skill;
		public AnimTweenTarget SelectTarget;
		public AnimTweenTarget AttackTarget;
        public AnimTweenTarget FinalBlowStart;
        public AnimTweenTarget FinalBlowEnd;
        public AnimTweenTarget PickMonster;

		public AnimTweenTarget OffScreen;

		public Transform OverkillLocator;
		public Transform CleaveLocator;
	}

	public ActionPositions PortraitActionPositions;

	public ActionPositions LandscapeActionPositions;

	public Animator CutoutLocator;

}
