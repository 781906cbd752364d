// Stand-in for the game server's mid-battle revive path (/mm/battle/revive).
using System;
using System.Collections.Generic;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		/// <summary>The health one health potion restores, as the game data's "health" potion says.</summary>
		public long HealthPotionValue = 100;

		/// <summary>
		/// Revives a fallen monster of the battle in progress for the health potions covering its maximum health.
		/// </summary>
		private object AnswerRevive(User user, string path, Dictionary<string, object> args)
		{
			if (path != "battle/revive")
			{
				return null;
			}
			if (user.Battle == null)
			{
				throw new Failure(400, 10031, "No battle in progress");
			}
			Armoury armoury = this.ArmouryOf(user.Id);
			long quantity = (long)Math.Ceiling(Long(args, "max_health") / (double)this.HealthPotionValue);
			if (armoury.Potions["h"] < quantity)
			{
				throw new Failure(400, 10407, "No potions left");
			}
			armoury.Potions["h"] -= quantity;
			return new Dictionary<string, object>() { { "inventory", this.Inventory(user) } };
		}
	}
}
