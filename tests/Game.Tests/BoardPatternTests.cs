/*
 * Checks that SpiralAroundPattern centred on column 3, row 4 gives only the centre at radius 0
 * and, at radius 1, eight distinct cells each one step away (Chebyshev distance), starting at
 * column 2, row 5.
 */
using System.Linq;
using Xunit;

public class BoardPatternTests
{
	[Fact]
	public void SpiralAroundWalksTheRingWithoutRepeats()
	{
		var centre = new SpiralAroundPattern(3, 4);

		Assert.Equal(new[] { (3, 4) }, centre.Around(0).Select(p => (p.Column, p.Row)));

		var ring = centre.Around(1).Select(p => (p.Column, p.Row)).ToList();
		Assert.Equal(8, ring.Count);
		Assert.Equal(8, ring.Distinct().Count());
		Assert.All(ring, p => Assert.Equal(1, System.Math.Max(System.Math.Abs(p.Item1 - 3), System.Math.Abs(p.Item2 - 4))));
		Assert.Equal((2, 5), ring[0]);
	}
}
