// Stand-in for the game server's account paths: /mm/account/meta sums up each asked account from the stand-in's users.
using System;
using System.Collections.Generic;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		/// <summary>
		/// The accounts named in user_ids (FenbeLio ids, comma-separated): level, monsters owned and premium currency.
		/// Ids of no user are left out.
		/// </summary>
		private object AnswerAccount(User user, string path, Dictionary<string, object> args)
		{
			if (path != "account/meta")
			{
				return null;
			}

			List<object> accounts = new List<object>();
			object ids;
			args.TryGetValue("user_ids", out ids);
			foreach (string id in Convert.ToString(ids).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				User account = this.Users.Find(u => u.Id.ToString() == id);
				if (account != null)
				{
					accounts.Add(new Dictionary<string, object>()
					{
						{ "fenbelio_id", account.Id },
						{ "master_level", account.Level },
						{ "monster_count", (long)account.Monsters.Count },
						{ "wallet", new Dictionary<string, object>() { { "p", account.Wallet["premium"] } } },
					});
				}
			}

			return new Dictionary<string, object>() { { "accounts", accounts } };
		}
	}
}
