using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;
using StandIn.Server;
using Xunit;

namespace Game.Tests
{
	public class MonsterTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();
		private readonly RequestManager m_backend;
		private readonly MMRequestManager m_game;
		private readonly User m_user;

		public MonsterTests()
		{
			m_server.Start(0);
			m_backend = new RequestManager(m_server.Url, null);
			MMConnectionConfig config = UnityEngine.ScriptableObject.CreateInstance<MMConnectionConfig>();
			config.ServerURL = m_server.Url;
			m_game = new MMRequestManager(config, new HMACSHA256(new byte[] { 1 }), new HMACSHA256(new byte[] { 2 }), null);

			UserService users = new UserService();
			users.Start(m_backend, null);
			var login = users.Login(null, AuthType.Guid, null);
			RunUntil(() => login.IsComplete);
			m_user = users.CurrentUser;
			Assert.True(Send("/mm/user/login", MM.Online.Request.Type.POST).IsSuccessful);
		}

		public void Dispose()
		{
			m_server.Stop();
		}

		private void RunUntil(Func<bool> done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply from the stand-in server");
				m_backend.UpdateRequests();
				m_game.UpdateRequests();
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Sends as the game's services do: TrainingService by GET with "monster", PlayerService and ArtefactsService by POST.
		/// </summary>
		private MM.Online.Request Send(string path, MM.Online.Request.Type type, params (string, object)[] args)
		{
			MM.Online.Request request = new MM.Online.Request(path, m_user, type);
			foreach ((string key, object value) in args)
			{
				request.SetArgument(key, value);
			}
			m_game.SendRequest(request);
			RunUntil(() => request.IsComplete);
			return request;
		}

		private static long Field(IDictionary<string, object> tree, string key)
		{
			return Convert.ToInt64(tree[key]);
		}

		private static IDictionary<string, object> Monster(MM.Online.Request reply, long id)
		{
			var list = (IList<object>)((IDictionary<string, object>)reply.ResponseData["monsters"])["list"];
			foreach (IDictionary<string, object> monster in list)
			{
				if (Field(monster, "id") == id)
				{
					return monster;
				}
			}
			return null;
		}

		[Fact]
		public void ChoosingASkillIsKeptOnTheMonster()
		{
			long id = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_01", 2, 0, 100)["id"]);

			MM.Online.Request reply = Send("/mm/monster/set_skill", MM.Online.Request.Type.POST, ("monster_id", id), ("skill_index", 2));

			Assert.True(reply.IsSuccessful);
			Assert.Equal(2, Field(Monster(reply, id), "sl"));
		}

		[Fact]
		public void AHealthPotionHealsToFullAndIsSpent()
		{
			var monster = m_server.AddMonster(m_user.FenbeLioID, "monster_01", 1, 0, 100);
			monster["h"] = 10L;
			long id = Convert.ToInt64(monster["id"]);
			m_server.ArmouryOf(m_user.FenbeLioID).Potions["h"] = 1;

			MM.Online.Request heal = Send("/mm/monster/boost_health", MM.Online.Request.Type.POST, ("monster", id));
			Assert.True(heal.IsSuccessful);
			Assert.Equal(100, Field(Monster(heal, id), "h"));
			var potions = (IDictionary<string, object>)((IDictionary<string, object>)heal.ResponseData["inventory"])["potions"];
			Assert.Equal(0, Field(potions, "h"));

			MM.Online.Request none = Send("/mm/monster/boost_health", MM.Online.Request.Type.POST, ("monster", id));
			Assert.False(none.IsSuccessful);
			Assert.Equal(400, none.Status.HttpStatusCode);
		}

		[Fact]
		public void AnExperiencePotionRaisesALevel()
		{
			long id = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_01", 1, 0, 100)["id"]);
			m_server.ArmouryOf(m_user.FenbeLioID).Potions["xp"] = 2;

			MM.Online.Request boost = Send("/mm/monster/boost_xp", MM.Online.Request.Type.POST, ("monster", id));

			Assert.True(boost.IsSuccessful);
			Assert.Equal(2, Field(Monster(boost, id), "l"));
			Assert.Equal(1, m_server.ArmouryOf(m_user.FenbeLioID).Potions["xp"]);
		}

		[Fact]
		public void TrainingThenSkippingEvolvesToTheNextTier()
		{
			long id = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_01", 1, 12, 100)["id"]);
			StandInServer.User user = m_server.FindUser(m_user.FenbeLioID);
			long soft = user.Wallet["soft"], premium = user.Wallet["premium"];

			MM.Online.Request train = Send("/mm/monster/train", MM.Online.Request.Type.GET, ("monster", id));
			Assert.True(train.IsSuccessful);
			var training = (IDictionary<string, object>)train.ResponseData["training"];
			Assert.True(Field(training, "tr") > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			Assert.Equal(2, Field(training, "s"));
			Assert.Equal(soft - m_server.EvolutionRule.Cost, user.Wallet["soft"]);

			Assert.False(Send("/mm/monster/finish_training", MM.Online.Request.Type.GET, ("monster", id)).IsSuccessful);

			MM.Online.Request skip = Send("/mm/monster/training/purchase", MM.Online.Request.Type.GET, ("monster", id));
			Assert.True(skip.IsSuccessful);
			var trained = (IDictionary<string, object>)skip.ResponseData["trained"];
			Assert.Equal(2, Field(trained, "t"));
			Assert.Equal(0, Field(trained, "tr"));
			Assert.Equal(premium - 30, user.Wallet["premium"]);
		}

		[Fact]
		public void FinishedTrainingEvolvesWithoutGems()
		{
			var monster = m_server.AddMonster(m_user.FenbeLioID, "monster_01", 3, 0, 100);
			monster["tr"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1;
			long premium = m_server.FindUser(m_user.FenbeLioID).Wallet["premium"];

			MM.Online.Request finish = Send("/mm/monster/finish_training", MM.Online.Request.Type.GET, ("monster", Convert.ToInt64(monster["id"])));

			Assert.True(finish.IsSuccessful);
			Assert.Equal(4, Field((IDictionary<string, object>)finish.ResponseData["trained"], "t"));
			Assert.Equal(premium, m_server.FindUser(m_user.FenbeLioID).Wallet["premium"]);
		}

		[Fact]
		public void TrainingNeedsShardsAndATierBelowTheTop()
		{
			long few = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_01", 1, 9, 100)["id"]);
			long top = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_02", StandInServer.MaxTier, 50, 100)["id"]);

			Assert.False(Send("/mm/monster/train", MM.Online.Request.Type.GET, ("monster", few)).IsSuccessful);
			Assert.False(Send("/mm/monster/train", MM.Online.Request.Type.GET, ("monster", top)).IsSuccessful);
		}

		[Fact]
		public void SkipCostIsTheMinutesLeftAtLeastOneTimesTheRateRoundedUp()
		{
			StandInServer.Evolution rule = new StandInServer.Evolution() { SkipPerMinute = 0.5 };

			Assert.Equal(1, StandInServer.SkipCost(rule, 0));
			Assert.Equal(1, StandInServer.SkipCost(rule, 61));
			Assert.Equal(30, StandInServer.SkipCost(rule, 3600));
		}

		[Fact]
		public void EquippingSwapsTheMonstersArtefactAndOnlyAFreeOneSells()
		{
			long id = Convert.ToInt64(m_server.AddMonster(m_user.FenbeLioID, "monster_01", 1, 0, 100)["id"]);
			long first = Convert.ToInt64(m_server.AddArtefact(m_user.FenbeLioID, "artefact_01")["id"]);
			long second = Convert.ToInt64(m_server.AddArtefact(m_user.FenbeLioID, "artefact_02")["id"]);
			StandInServer.User user = m_server.FindUser(m_user.FenbeLioID);
			long soft = user.Wallet["soft"];

			Assert.True(Send("/mm/monster/artefact/attach", MM.Online.Request.Type.POST, ("monster", id), ("artefact", first)).IsSuccessful);
			MM.Online.Request swap = Send("/mm/monster/artefact/attach", MM.Online.Request.Type.POST, ("monster", id), ("artefact", second));
			Assert.True(swap.IsSuccessful);
			Assert.Equal(second, Field(Monster(swap, id), "a"));
			var artefacts = m_server.ArmouryOf(m_user.FenbeLioID).Artefacts;
			Assert.Equal(-1, Field(artefacts.Find(a => Field(a, "id") == first), "m"));
			Assert.Equal(id, Field(artefacts.Find(a => Field(a, "id") == second), "m"));

			Assert.False(Send("/mm/artefacts/sell", MM.Online.Request.Type.POST, ("artefact", second)).IsSuccessful);
			MM.Online.Request sell = Send("/mm/artefacts/sell", MM.Online.Request.Type.POST, ("artefact", first));
			Assert.True(sell.IsSuccessful);
			Assert.Single(artefacts);
			Assert.Equal(soft + StandInServer.ArtefactSellPrice, user.Wallet["soft"]);

			MM.Online.Request detach = Send("/mm/monster/artefact/detach", MM.Online.Request.Type.POST, ("monster", id), ("artefact", second));
			Assert.True(detach.IsSuccessful);
			Assert.Equal(-1, Field(Monster(detach, id), "a"));
			Assert.Single((IList<object>)Send("/mm/artefacts/list", MM.Online.Request.Type.POST).ResponseData["artefacts"]);
		}
	}
}
