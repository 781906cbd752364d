using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	/// <summary>
	/// The keys it takes to start a raid on an alliance of each faction colour; a colour without a
	/// cost cannot be raided.
	/// </summary>
	public class AllianceAttackCosts
	{
		public int? RedKeyCost { get; private set; }
		public int? GreenKeyCost { get; private set; }
		public int? BlueKeyCost { get; private set; }
		public int? PrupleKeyCost { get; private set; }
		public int? YellowKeyCost { get; private set; }

		public static AllianceAttackCosts CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			return new AllianceAttackCosts
			{
				RedKeyCost = ReadCost(dataTree, "red"),
				GreenKeyCost = ReadCost(dataTree, "green"),
				BlueKeyCost = ReadCost(dataTree, "blue"),
				PrupleKeyCost = ReadCost(dataTree, "dark"),
				YellowKeyCost = ReadCost(dataTree, "light")
			};
		}

		private static int? ReadCost(IDictionary<string, object> dataTree, string key)
		{
			int cost;
			if (Helpers.TryGetTypedValue(dataTree, key, out cost))
				return cost;
			return null;
		}
	}
}
