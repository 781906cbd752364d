/*
 * A power gem that asks the board for MatchVertical gems above and below its own cell. It then
 * plays one launch effect parented to its gem, rotated 90 degrees about the z axis so it runs
 * along the column, built from vertical bounds of the same size, and the explosion audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class SmallVertical : PowerGem
	{
		public int MatchVertical = 3;
			
		public override void FindMatches(List<Gem> gems, bool matchAdjacent)
		{
			gems = ExecuteLimitedVerticalMatch(m_gem.Row, m_gem.Column, MatchVertical, gems);
		}

		public override MatchBounds GetMatchBounds()
		{
			return new MatchBounds().FromVertical(MatchVertical);
		}

		public override IEnumerator LaunchEffects()
		{		
			var instance =  (GameObject)Instantiate(LaunchEffect.gameObject);
			instance.transform.SetParent(m_gem.transform, false);

			instance.transform.Rotate (Vector3.forward, 90, Space.World);

			var bounds = GetMatchBounds();
			var component = instance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);

			component.PlayEffect();
			PlayExplosionAudio();

			yield break;
		}
	}
}
