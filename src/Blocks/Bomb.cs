/*
 * Makes the bomb power gem match a square of gems of size Radius around itself, then play one
 * explosion effect and the explosion sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks {
	public class Bomb : PowerGem {
		public int Radius = 1;

		public override void FindMatches(List<Gem> gems, bool matchAdjacent) {
			gems = ExecuteSquareMatch(m_gem.Row, m_gem.Column, Radius, gems);
		}

		public override MatchBounds GetMatchBounds() {
			return new MatchBounds().FromRadius(1);
		}

		public override IEnumerator LaunchEffects() {
			GameObject effectInstance = Instantiate(LaunchEffect.gameObject);
			// The effect is scheduled to be destroyed after five seconds. It is then moved by the
			// gem's position and parented under the gem's parent, keeping its world placement.
			Destroy(effectInstance, 5);
			effectInstance.transform.Translate(m_gem.transform.position);
			effectInstance.transform.SetParent(m_gem.transform.parent, true);

			MatchBounds bounds = GetMatchBounds();

			PowerGemLaunchEffect component = effectInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
			component.PlayEffect();

			PlayExplosionAudio();
			yield break;
		}
	}
}
