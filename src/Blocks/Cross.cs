/*
 * Makes the cross power gem match the whole row and column through the gem. Two copies of the
 * launch effect draw it, one turned upright.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks {
	public class Cross : PowerGem {

		public override void FindMatches(List<Gem> gems, bool matchedAdjacent) {
			ExecuteCrossMatch(0, 0, gems);
		}

		public override MatchBounds GetMatchBounds() {
			// FromRows(1) spans the board width with no extra rows, and FromColumns(1) spans its
			// height with no extra columns.
			return new MatchBounds().FromRows(1).FromColumns(1);
		}

		public override IEnumerator LaunchEffects() {
			GameObject horInstance = Instantiate(LaunchEffect.gameObject);
			GameObject vertInstance = Instantiate(LaunchEffect.gameObject);

			horInstance.transform.SetParent(m_gem.transform, false);
			vertInstance.transform.SetParent(m_gem.transform, false);

			// Rotating one copy 90 degrees about Z turns the horizontal strip into the vertical
			// arm.
			vertInstance.transform.Rotate(Vector3.forward, 90, Space.Self);

			MatchBounds bounds = GetMatchBounds();

			PowerGemLaunchEffect horComponent = horInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
			PowerGemLaunchEffect vertComponent = vertInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);

			horComponent.PlayEffect();
			vertComponent.PlayEffect();

			PlayExplosionAudio();
			yield break;
		}
	}
}
