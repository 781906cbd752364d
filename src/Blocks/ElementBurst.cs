/*
 * Matches every gem on the board that shares this gem's element, skipping gems already collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks {
	public class ElementBurst : Block {
		public override void FindMatches(List<Gem> gems, bool matchAdjacent) {
			Board board = SceneSingleton<Board>.Instance;

			List<Gem> gemsList = board.Gems;
			foreach (var cgem in gemsList) {
				if (cgem.Element != m_gem.Element) {
					continue;
				}

				if (gems.Contains(cgem)) {
					continue;
				}

				gems.Add(cgem);
				// Passing matchAdjacent false asks each added gem not to pull in its matching
				// neighbours.
				cgem.Matched(gems, matchAdjacent: false);
			}
		}
	}
}
