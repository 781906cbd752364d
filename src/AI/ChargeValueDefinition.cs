using System;
using System.Collections.Generic;

namespace AI
{
	/// <summary>
	/// The skill charge range of a class's monsters, one row per difficulty, designation and whether
	/// the monster is the one in battle. A combination without a row gives 0.
	/// </summary>
	[Serializable]
	public class ChargeValueDefinition
	{
		public enum Designation
		{
			Trash,
			Monster,
			Boss
		}

		[Serializable]
		public class Range
		{
			public Difficulty Difficulty;
			public Designation Designation;
			public bool Boss;
			public int Min;
			public int Max;
		}

		public Class Class;
		public List<Range> Ranges = new List<Range>();

		public int GetMin(Difficulty difficulty, Designation designation, bool boss)
		{
			Range range = Find(difficulty, designation, boss);
			return range != null ? range.Min : 0;
		}

		public int GetMax(Difficulty difficulty, Designation designation, bool boss)
		{
			Range range = Find(difficulty, designation, boss);
			return range != null ? range.Max : 0;
		}

		private Range Find(Difficulty difficulty, Designation designation, bool boss)
		{
			return Ranges.Find(r => r.Difficulty == difficulty && r.Designation == designation && r.Boss == boss);
		}
	}
}
