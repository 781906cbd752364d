using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using StandIn.Server;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The campaign map as the stand-in server answers it. MapService, the Map requests, MapCity and
	/// MapNode are not in the build yet, so the client side of these jobs is not driven here.
	/// </summary>
	public class MapTests : IDisposable
	{
		private readonly StandInServer m_server = new StandInServer();
		private readonly HttpClient m_http = new HttpClient();
		private User m_user;

		public MapTests()
		{
			m_server.Start(0);
			RequestManager requests = new RequestManager(m_server.Url, null);
			UserService users = new UserService();
			users.Start(requests, null);
			var login = users.Login(null, AuthType.Guid, null);
			Stopwatch clock = Stopwatch.StartNew();
			while (!login.IsComplete && clock.Elapsed.TotalSeconds < 10)
			{
				requests.UpdateRequests();
				System.Threading.Thread.Sleep(5);
			}
			m_user = users.CurrentUser;
			Post("user/login", null);
		}

		public void Dispose()
		{
			m_server.Stop();
			m_http.Dispose();
		}

		private JsonElement Post(string path, object args, int status = 200)
		{
			HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, m_server.Url + "/mm/" + path);
			message.Headers.Add("mm-user", m_user.FenbeLioID.ToString());
			message.Headers.Add("mm-session", m_user.SessionToken);
			message.Content = new StringContent(JsonSerializer.Serialize(args ?? new Dictionary<string, object>()), Encoding.UTF8, "application/json");
			HttpResponseMessage response = m_http.Send(message);
			Assert.Equal(status, (int)response.StatusCode);
			return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
		}

		private void Win(long node)
		{
			Post("map/node/start", new { node });
			Post("battle/begin", new { node });
			Post("battle/submit", new { });
			Post("map/node/end", new { node });
		}

		private static byte[] Nodes(JsonElement reply)
		{
			return Convert.FromBase64String(reply.GetProperty("map").GetProperty("nodes").GetString());
		}

		[Fact]
		public void NodesUnlockInOrder()
		{
			JsonElement start = Post("map/node/start", new { node = 1 });
			Assert.Equal(1, start.GetProperty("node").GetProperty("i").GetInt64());
			Assert.Equal(0x08, start.GetProperty("node").GetProperty("n").GetInt64());
			Assert.Equal(1, start.GetProperty("map").GetProperty("progression").GetInt64());
			Post("map/node/start", new { node = 2 }, 400);

			Win(1);
			JsonElement end = Post("map/node/start", new { node = 2 });
			Assert.Equal(0x08 | 0x10 | 3, Nodes(end)[0]);
			Assert.Equal(3, end.GetProperty("map").GetProperty("progression").GetInt64());
		}

		[Fact]
		public void TravelNeedsTheCityBeforeItPlayed()
		{
			Post("map/city/go", new { city = 2, difficulty = 0 }, 400);
			Post("map/city/go", new { city = 1, difficulty = 1 }, 400);
			for (long node = 1; node <= 5; ++node)
			{
				Win(node);
			}

			JsonElement go = Post("map/city/go", new { city = 2, difficulty = 0 });
			JsonElement map = go.GetProperty("map");
			Assert.Equal(2, map.GetProperty("city").GetInt64());
			Assert.Equal(1, map.GetProperty("progression").GetInt64());
			Assert.Equal(2, map.GetProperty("cities").GetArrayLength());
			Assert.True(map.GetProperty("cities")[0].GetProperty("last").GetBoolean());
			Assert.Equal(15, map.GetProperty("cities")[0].GetProperty("s").GetInt64());
			Assert.Equal(1, Post("map/node/start", new { node = 6 }).GetProperty("node").GetProperty("i").GetInt64());
		}

		[Fact]
		public void CleanupRunsItsTimeThenPaysItsReward()
		{
			m_server.CleanupRewards[1] = "REWARD_CLEANUP_1";
			Post("map/node/cleanup/start", new { node = 1 }, 400);
			Win(1);
			long coins = m_server.FindUser(m_user.FenbeLioID).Wallet["soft"];

			JsonElement started = Post("map/node/cleanup/start", new { node = 1 });
			Assert.Equal(0x20, started.GetProperty("node").GetProperty("n").GetInt64() & 0x20);
			Assert.InRange(started.GetProperty("node").GetProperty("ct").GetInt64(), m_server.CleanupSeconds - 2, m_server.CleanupSeconds);
			Assert.Equal(coins - m_server.CleanupPrice, m_server.FindUser(m_user.FenbeLioID).Wallet["soft"]);
			Assert.Equal(0, Post("3/map/node/cleanup/finish", new { nodes = new[] { 1 } }).GetProperty("rewards").GetArrayLength());

			m_server.MapOf(m_user.FenbeLioID).CleanupEnds["0:1"] = 0;
			JsonElement reward = Assert.Single(Post("3/map/node/cleanup/finish", new { nodes = new[] { 1 } }).GetProperty("rewards").EnumerateArray());
			Assert.Equal("REWARD_CLEANUP_1", reward.GetProperty("rid").GetString());
			Assert.Equal(1, reward.GetProperty("nid").GetInt64());
			Assert.Equal(0x40, Nodes(Post("3/map/node/cleanup/finish", new { nodes = new[] { 1 } }))[0] & 0x40);
		}
	}
}
