/*
 * Makes the heavy cross power gem run a row-and-column match centred on itself and on the cells at
 * diagonal offsets (-1,-1) and (1,1). Launch effects use the same offsets and place a horizontal
 * and a vertical copy on each centre that holds a gem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks {
	public class HeavyCross : PowerGem {

		public override void FindMatches(List<Gem> gems, bool matchedAdjacent) {
			// Offsets are read in pairs, column first and then row, so this loop makes three
			// calls: (0,0), (-1,-1) and (1,1).
			for (int i = 0; i < AroundOffsets.Length; i += 2) {
				int columnOffset = AroundOffsets[i];
				int rowOffset = AroundOffsets[i + 1];
				ExecuteCrossMatch(rowOffset, columnOffset, gems);
			}
		}

		public override MatchBounds GetMatchBounds() {
			// Six offsets give 3, so FromRows(3) and FromColumns(3) each add a half-thickness of 1
			// beside the full-board span.
			int bounds = AroundOffsets.Length / 2;
			return new MatchBounds().FromRows(bounds).FromColumns(bounds);
		}

		public override IEnumerator LaunchEffects() {
			MatchBounds bounds = GetMatchBounds();
			for (int i = 0; i < AroundOffsets.Length; i += 2) {
				int columnOffset = AroundOffsets[i];
				int rowOffset = AroundOffsets[i + 1];

				Gem gem = m_board.GetAtPosition(m_gem.Column + columnOffset, m_gem.Row + rowOffset);
				// Where no gem sits at an offset, no effect is placed there.
				if (gem != null) {
					GameObject horInstance = Instantiate(LaunchEffect.gameObject);
					GameObject vertInstance = Instantiate(LaunchEffect.gameObject);

					horInstance.transform.SetParent(gem.transform, false);
					vertInstance.transform.SetParent(gem.transform, false);

					vertInstance.transform.Rotate(Vector3.forward, 90, Space.Self);

					PowerGemLaunchEffect horComponent = horInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
					PowerGemLaunchEffect vertComponent = vertInstance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);

					horComponent.PlayEffect();
					vertComponent.PlayEffect();
				}
			}
			PlayExplosionAudio();
			yield break;
		}

		private static readonly int[] AroundOffsets = new int[] {
			0,0,
			-1,-1,
			1,1
		};
	}
}
