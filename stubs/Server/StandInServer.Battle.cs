// Stand-in for the game server's battle wave path (/mm/battle/complete_wave) and the submit of a battle: stars and a capture when won, nothing when lost.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn.Server
{
	public partial class StandInServer
	{
		/// <summary>
		/// A wave's result within the battle begun last: the sent monsters' health is kept and returned; a lost wave
		/// marks the battle lost, so its submit gives nothing. A won battle's submit gives experience to the player's own
		/// monsters (a helper gains none), tells its stars and offers one of its opponents to capture.
		/// </summary>
		private object AnswerBattle(User user, string path, Dictionary<string, object> args)
		{
			if (path != "battle/complete_wave" && !(path == "battle/submit" && user.Battle != null))
			{
				return null;
			}
			if (user.Battle == null)
			{
				throw new Failure(400, 10031, "No battle in progress");
			}
			if (path == "battle/submit" && !user.Battle.ContainsKey("lost"))
			{
				long node = (long)user.Battle["node"];
				if (args.TryGetValue("player_monsters", out object team) && team is List<object>)
				{
					args["player_monsters"] = ((List<object>)team).Where(e => e is Dictionary<string, object> pair && user.Monsters.Exists(m => Convert.ToInt64(m["id"]) == Convert.ToInt64(pair["id"]))).ToList();
				}
				Dictionary<string, object> result = (Dictionary<string, object>)this.BattleSubmit(user, args);
				result["stars"] = user.MapStars[node];
				Dictionary<string, object> capture = this.OfferCapture(user, node);
				if (capture != null)
				{
					result["capture_monster"] = capture;
				}
				return result;
			}
			if (path == "battle/submit")
			{
				user.Battle = null;
				Dictionary<string, object> reply = this.PlayerState(user);
				reply["exp"] = new Dictionary<string, object>() { { "user", 0L }, { "monsters", new List<object>() } };
				return reply;
			}

			if (args.TryGetValue("won", out object won) && won is bool && !(bool)won)
			{
				user.Battle["lost"] = true;
			}
			List<object> monsters = new List<object>();
			if (args.TryGetValue("player_monsters", out object sent) && sent is List<object>)
			{
				foreach (object entry in (List<object>)sent)
				{
					Dictionary<string, object> pair = entry as Dictionary<string, object>;
					Dictionary<string, object> owned = pair == null ? null : user.Monsters.Find(m => Convert.ToInt64(m["id"]) == Convert.ToInt64(pair["id"]));
					if (owned != null)
					{
						owned["h"] = Convert.ToInt64(pair["h"]);
						monsters.Add(owned);
					}
				}
			}
			return new Dictionary<string, object>() { { "monsters", monsters } };
		}
	}
}
