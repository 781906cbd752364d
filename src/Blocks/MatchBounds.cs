/*
 * Describes how far a power gem's effect reaches, using chained calls that each set some
 * components and return the same object. In ExtentsHorizontal, x is the sideways reach and y is
 * the row half-thickness. In ExtentsVertical, x is the column half-thickness and y is the vertical
 * reach.
 */
using UnityEngine;

namespace Blocks {
	public class MatchBounds {
		public Vector2 ExtentsHorizontal;
		public Vector2 ExtentsVertical;

		public MatchBounds FromHorizontal(int gems) {
			ExtentsHorizontal.x = Mathf.FloorToInt(gems / 2f);
			return this;
		}

		public MatchBounds FromVertical(int gems) {
			ExtentsVertical.y = Mathf.FloorToInt(gems / 2f);
			return this;
		}

		public MatchBounds FromRows(int rows) {
			var instance = SceneSingleton<Board>.Instance;
			// The sideways reach is the whole board width, so a row effect always spans the board;
			// 3 rows gives a half-thickness of 1.
			ExtentsHorizontal.x = instance.BoardLayouts.Width;
			ExtentsHorizontal.y = Mathf.FloorToInt(rows / 2f);
			return this;
		}

		public MatchBounds FromColumns(int columns) {
			ExtentsVertical.x = Mathf.FloorToInt(columns / 2f);
			var instance = SceneSingleton<Board>.Instance;
			ExtentsVertical.y = instance.BoardLayouts.Height;
			return this;
		}

		public MatchBounds FromCross(int gems) {
			var val = Mathf.FloorToInt(gems / 4f);
			ExtentsHorizontal.x = val;
			ExtentsVertical.y = val;
			return this;
		}

		public MatchBounds FromRadius(int radius) {
			ExtentsHorizontal.x = radius;
			ExtentsHorizontal.y = radius;
			ExtentsVertical.x = radius;
			ExtentsVertical.y = radius;
			return this;
		}
	}
}
