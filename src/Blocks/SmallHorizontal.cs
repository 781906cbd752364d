/*
 * A power gem that asks the board for MatchHorizontal gems to the right and left of its own cell.
 * It then plays one unrotated launch effect parented to its gem, built from horizontal bounds of
 * the same size, and the explosion audio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks
{
	public class SmallHorizontal : PowerGem
	{
		public int MatchHorizontal = 3;

		public override void FindMatches(List<Gem> gems, bool matchAdjacent)
		{
			gems = ExecuteLimitedHorizontalMatch(m_gem.Row, m_gem.Column, MatchHorizontal, gems);
		}

		public override IEnumerator LaunchEffects()
		{		
			var instance =  (GameObject)Instantiate(LaunchEffect.gameObject);
			instance.transform.SetParent(m_gem.transform, false);

			var bounds = GetMatchBounds();
			var component = instance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
            
			component.PlayEffect();
            PlayExplosionAudio();

			yield break;
		}

		public override MatchBounds GetMatchBounds()
		{
			return new MatchBounds().FromHorizontal(MatchHorizontal);
		}
	}
}
