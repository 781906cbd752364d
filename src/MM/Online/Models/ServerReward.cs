using System.Collections.Generic;
using MelriLor.FenbeLio;

namespace MM.Online.Models
{
	public class ServerReward
	{
		public string RewardIdentifier;
		public long Count = 1;

		/// <summary>
		/// A reward is either its identifier alone or a tree with "rid" and an optional count "c".
		/// </summary>
		public static ServerReward CreateFromDataTree(object dataTree)
		{
			var identifier = dataTree as string;
			if (identifier != null)
			{
				return new ServerReward { RewardIdentifier = identifier };
			}

			var tree = dataTree as IDictionary<string, object>;
			if (tree != null && Helpers.TryGetTypedValue(tree, "rid", out identifier))
			{
				var reward = new ServerReward { RewardIdentifier = identifier };
				long count;
				if (Helpers.TryGetTypedValue(tree, "c", out count))
				{
					reward.Count = count;
				}
				return reward;
			}

			return null;
		}
	}
}
