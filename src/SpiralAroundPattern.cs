/*
 * Grid cell whose Around method yields the ring of cells at a given radius around it. The ring
 * runs along the top edge left to right, down the right edge, back along the bottom, and up the
 * left edge. Each edge yields 2·radius cells starting at its corner, so radius 1 gives 8 cells and
 * radius 2 gives 16. Radius 0 yields the cell itself, and a negative radius yields nothing because
 * every loop bound is negative.
 */
using System.Collections.Generic;
using UnityEngine;

internal struct SpiralAroundPattern
{
	public int Column;
	public int Row;
	public SpiralAroundPattern(int col, int row)
	{
		this.Column = col;
		this.Row = row;
	}
	public IEnumerable<SpiralAroundPattern> Around(int radius)
	{
		int length = radius * 2;
		SpiralAroundPattern tl = new SpiralAroundPattern(-1 * radius, 1 * radius);
		SpiralAroundPattern tr = new SpiralAroundPattern(1 * radius, 1 * radius);
		SpiralAroundPattern br = new SpiralAroundPattern(1 * radius, -1 * radius);
		SpiralAroundPattern bl = new SpiralAroundPattern(-1 * radius, -1 * radius);
		if (radius == 0)
		{
			yield return this;
		}
		else
		{
			int i = 0;
			while (i < length)
			{
				// For radius 1 around (0,0), the top edge yields (-1,1) and (0,1); the corner
				// (1,1) starts the right edge.
				yield return new SpiralAroundPattern(this.Column + tl.Column + i, this.Row + tl.Row);
				i++;
			}
			i = 0;
			while (i < length)
			{
				yield return new SpiralAroundPattern(this.Column + tr.Column, this.Row + tr.Row - i);
				i++;
			}
			i = 0;
			while (i < length)
			{
				yield return new SpiralAroundPattern(this.Column + br.Column - i, this.Row + br.Row);
				i++;
			}
			i = 0;
			while (i < length)
			{
				yield return new SpiralAroundPattern(this.Column + bl.Column, this.Row + bl.Row + i);
				i++;
			}
		}
		yield break;
	}
}
