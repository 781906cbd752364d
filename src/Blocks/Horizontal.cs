/*
 * Makes the horizontal power gem match Rows full rows centred on its own row, and places a launch
 * effect on the gem in each of those rows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks {
	public class Horizontal : PowerGem {
		public int Rows = 1;

		public override void FindMatches(List<Gem> gems, bool matchAdjacent) {
			// With Rows 3 at row 5, matching starts at row 4 and covers 4, 5 and 6. The effects
			// follow RowOffsets order, so they land on rows 5, 4 and 6.
			int row = m_gem.Row - Rows / 2;

			for (int i = 0; i < Rows; i++) {
				gems = ExecuteHorizontalMatch(row + i, gems);
			}
		}

		public override IEnumerator LaunchEffects() {
			MatchBounds bounds = GetMatchBounds();

			for (int i = 0; i < Rows; i++) {
				Gem gem = m_board.GetAtPosition(m_gem.Column, m_gem.Row + RowOffsets[i]);
				if (gem != null) {
					GameObject instance = Instantiate(LaunchEffect.gameObject);
					instance.transform.SetParent(gem.transform, false);

					PowerGemLaunchEffect component = instance.GetComponent<PowerGemLaunchEffect>().Construct(this, bounds);
					component.PlayEffect();
				}
			}

			PlayExplosionAudio();
			yield break;
		}

		public override MatchBounds GetMatchBounds() {
			return new MatchBounds().FromRows(Rows);
		}

		private static readonly int[] RowOffsets = new int[] {
			0,
			-1,1,
			-2,2
		};
	}
}
