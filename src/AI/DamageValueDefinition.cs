using System;
using System.Collections.Generic;

namespace AI
{
	/// <summary>
	/// The damage range of a class's simulated gem matches, one row per difficulty. A difficulty
	/// without a row gives 0.
	/// </summary>
	[Serializable]
	public class DamageValueDefinition
	{
		[Serializable]
		public class Range
		{
			public Difficulty Difficulty;
			public int Min;
			public int Max;
		}

		public Class Class;
		public List<Range> Ranges = new List<Range>();

		public int GetMin(Difficulty difficulty)
		{
			Range range = Ranges.Find(r => r.Difficulty == difficulty);
			return range != null ? range.Min : 0;
		}

		public int GetMax(Difficulty difficulty)
		{
			Range range = Ranges.Find(r => r.Difficulty == difficulty);
			return range != null ? range.Max : 0;
		}
	}
}
