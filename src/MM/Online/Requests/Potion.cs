/*
 * Spends potions through the player service. A health potion or an experience potion is spent on
 * one monster, identified by its definition's Identifier; a team stat boost is spent at a given
 * level. The static Potion factory builds each request. Each coroutine logs in, stops if no player
 * results, waits on one call and copies its status and outcome. Only the health potion request
 * shows the blocking screen while it runs, and it hides the screen on both exit paths.
 */
using MelriLor.FenbeLio;
using MM.Online.Models;

namespace MM.Online.Requests
{
    public static class Potion
	{
		public static SpendMonsterHealthPotion HealMonster(Definitions.MonsterDefinition definition)
		{
			return new SpendMonsterHealthPotion(definition);
		}

		public static SpendMonsterExpPotion BoostExpMonster(Definitions.MonsterDefinition definition)
		{
			return new SpendMonsterExpPotion(definition);
		}

		public static SpendStatBoostPotion BoostTeamStats(int level)
		{
			return new SpendStatBoostPotion(level);
		}
	}

	public class SpendMonsterHealthPotion : ServiceRequest
	{
		private Definitions.MonsterDefinition m_definition;

		public SpendMonsterHealthPotion(Definitions.MonsterDefinition definition) : base()
		{
			m_definition = definition;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			RequestBlockerScreen.Instance.Show();

			var playerRequest = MonsterMasterUser.Login(null, null);
			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				RequestBlockerScreen.Instance.Hide();
				yield break;
			}

			PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();

			AsyncMMOperation<bool> request = playerService.SpendMonsterHealthPotion(m_definition.Identifier);

			yield return request.Wait();

			Status = request.Request.Status;
			// IsSuccessful is assigned directly, so a failed spend sets it to false. The other two
			// requests only ever set it to true.
			IsSuccessful = request.IsSuccessful;

			RequestBlockerScreen.Instance.Hide();
		}
	}

	public class SpendMonsterExpPotion : ServiceRequest
	{
		private Definitions.MonsterDefinition m_definition;

		public SpendMonsterExpPotion(Definitions.MonsterDefinition definition) : base()
		{
			m_definition = definition;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var playerRequest = MonsterMasterUser.Login(null, null);
			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				yield break;
			}

			PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();

			AsyncMMOperation<bool> request = playerService.SpendMonsterExpPotion(m_definition.Identifier);

			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}

	public class SpendStatBoostPotion : ServiceRequest
	{
		private int m_level;

		public SpendStatBoostPotion(int level) : base()
		{
			m_level = level;
		}

		protected override System.Collections.IEnumerator ProcessRequest()
		{
			var playerRequest = MonsterMasterUser.Login(null, null);
			yield return playerRequest;

			if (playerRequest.Player == null)
			{
				yield break;
			}

			PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();

			// The level is forwarded unchanged, with no range check on this side.
			AsyncMMOperation<bool> request = playerService.SpendTeamBoostPotion(m_level);
			yield return request.Wait();

			Status = request.Request.Status;
			if (request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
	}
}
