/*
 * A power gem that asks the board for CrossMatchedCount gems around its own cell along both its
 * row and column. It launches two copies of the launch effect on itself, the second rotated 90
 * degrees about the z axis so one runs along the row and one along the column. Both copies are
 * built from the same cross bounds, followed by the explosion audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class SmallCross : PowerGem
	{
		public int CrossMatchedCount = 4;

		public override void FindMatches(List<Gem> gems, bool matchAdjacent)
		{
			gems = ExecuteLimitedCrossMatch(m_gem.Row, m_gem.Column, CrossMatchedCount, gems);
		}
			
		public override IEnumerator LaunchEffects()
		{		
			var horInstance =  (GameObject)Instantiate(LaunchEffect.gameObject);
            var vertInstance =  (GameObject)Instantiate(LaunchEffect.gameObject);

			horInstance.transform.SetParent(m_gem.transform, false);
			vertInstance.transform.SetParent(m_gem.transform, false);
			vertInstance.transform.Rotate (Vector3.forward, 90, Space.World);

			var bounds = GetMatchBounds();
			var horComponent = horInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
			var vertComponent = vertInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);

			horComponent.PlayEffect();
			vertComponent.PlayEffect();
            PlayExplosionAudio();
			yield break;
		}

		public override MatchBounds GetMatchBounds()
		{
			return new MatchBounds().FromCross(CrossMatchedCount);
		}
    }
}
