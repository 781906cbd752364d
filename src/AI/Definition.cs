using System;

namespace AI
{
	/// <summary>
	/// One class's weights at one difficulty for picking a monster: each stat and the health share
	/// scale the candidate's value, and the element weight is added for its matchup.
	/// </summary>
	[Serializable]
	public class Definition
	{
		public Class Class;
		public Difficulty Difficulty;
		public float Damage;
		public float CriticalChance;
		public float Armour;
		public float Health;
		public float Good;
		public float Bad;
		public float Neutral;
	}
}
