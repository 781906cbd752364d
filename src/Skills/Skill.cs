/*
 * Base for skills cast by a monster, resolving the caster's opponent from the battle's two active
 * monster slots.
 */
using Skills.Modifications;
using UnityEngine;
using MelriLor.Core;

namespace Skills
{
	public class Skill : ScriptableObject
	{
		public Monster CastingMonster;

		public Monster OpponentMonster
		{
			get
			{
				// Any caster not in the opponent slot, including one in neither slot, gets the
				// opponent slot's monster.
				if (SceneSingleton<Battle>.Instance.OpponentMonster == CastingMonster)
				{
					return SceneSingleton<Battle>.Instance.PlayerMonster;
				}
				else
				{
					return SceneSingleton<Battle>.Instance.OpponentMonster;
				}
			}
		}

		public virtual float CastTime
		{
			get
			{
				return 1.0f;
			}
		}

		public bool CanActivate
		{
			get
			{
				return CastingMonster.Health.Dead ? false : true;
			}
		}

		public virtual void Attach(Block block) {}
	}
}
