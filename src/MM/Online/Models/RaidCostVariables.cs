/*
 * Holds the raid-find reduction ratio read from the "rfk_ratio" key; the helper's result is
 * ignored, so the property takes the out value either way.
 */
using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class RaidCostVariables
	{
		public float RaidFindReductionPercent { get; private set; }
		
		public static RaidCostVariables CreateFromDataTree(IDictionary<string, object>dataTree)
		{
			float cost;
			Helpers.TryGetTypedValue(dataTree, "rfk_ratio", out cost);
			
			return new RaidCostVariables
			{
				RaidFindReductionPercent = cost
			};
		}
	}
}
