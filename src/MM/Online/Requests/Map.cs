/*
 * Handles map progression: starting and entering cities, starting and finishing nodes, and
 * starting and finishing node cleanups. Each request is built by the static Map factory and runs
 * as a login-first coroutine against MapService. Node start and node finish share one class, whose
 * flag chooses the call the retry handler repeats. On success the local MapNode is updated from
 * the server's node. Finishing a cleanup can cover one node or a list of node numbers, and it
 * exposes the server's reward response. Some calls go through the auto-retry handler, while others
 * wait on a single operation.
 */
using System.Collections.Generic;

using Definitions;
using MM.Online.Models;

namespace MM.Online.Requests
{
    public static class Map
	{
		public static MapCityStart StartNextCity(MapCity city)
		{
			return new MapCityStart(city);
		}

		public static MapCityGo GoToCity(int index, MapDifficulty difficulty)
		{
			return new MapCityGo(index, difficulty);
		}

		public static MapNodeStartCleanup NodeStartCleanup(MapNode node)
		{
			return new MapNodeStartCleanup(node);
		}

		public static MapNodeFinishCleanup NodeFinishCleanup(MapNode node)
		{
			return new MapNodeFinishCleanup(node);
		}

		/// <summary>
		/// Builds one finish request that covers several node numbers, sent together in a single
		/// call.
		/// </summary>
		public static MapNodeFinishCleanup NodeFinishCleanup(List<int> nodeIndices)
		{
			return new MapNodeFinishCleanup(nodeIndices);
		}

		public static MapNodeStartFinish NodeStart(MapNode node)
		{
			return new MapNodeStartFinish(node, true);
		}

		public static MapNodeStartFinish NodeFinish(MapNode node)
		{
			return new MapNodeStartFinish(node, false);
		}

		public class MapNodeStartCleanup : ServiceRequest
		{
			private MapNode m_node;

			public bool CleanupStarted
			{
				get;
				private set;
			}

			public MapNodeStartCleanup(MapNode node) 
				: base()
			{
				m_node = node;
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				MapDatabase mapDatabase = MapDatabase.Instance;
				MapService mapService = OnlineServiceManager.Instance.GetService<MapService>();

				AsyncMMOperation<bool> request = mapService.NodeStartCleanup(m_node.Number);
				yield return request.Wait();

				Status = request.Request.Status;
				IsSuccessful = request.IsSuccessful;
				// CleanupStarted needs both a successful call and a true payload. A call that
				// succeeds but returns false leaves IsSuccessful true and CleanupStarted false.
				CleanupStarted = request.IsSuccessful && request.Data;
			}
		}

		public class MapNodeFinishCleanup : ServiceRequest
		{
			private MapService.CleanupRewardResponse m_cleanResponse;

			/// <summary>
			/// Holds the node numbers sent in one finish call. The list is filled once in the
			/// constructor, in the order given.
			/// </summary>
			private List<int> m_nodes = new List<int>();

			public bool CleanupFinished
			{
				get;
				private set;
			}

			public MapService.CleanupRewardResponse CleanResponse
			{
				get
				{
					return m_cleanResponse;
				}
			}

			public MapNodeFinishCleanup(MapNode node) 
				: base()
			{
				m_nodes.Add(node.Number);
			}

			/// <summary>
			/// AddRange copies the numbers into this request's own list, so later changes to the
			/// caller's list do not alter the request.
			/// </summary>
			public MapNodeFinishCleanup(List<int> nodes)
				: base()
			{
				m_nodes.AddRange(nodes);
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				MapDatabase mapDatabase = MapDatabase.Instance;
				MapService mapService = OnlineServiceManager.Instance.GetService<MapService>();

				AutoRetryRequestHandler<MapService.CleanupRewardResponse> autoRetry = AutoRetryRequest.Create(() => 
				{
					return mapService.NodeFinishCleanup(m_nodes);
				});

				yield return autoRetry.Execute(true, true, "QUIT");

				AsyncMMOperation<MapService.CleanupRewardResponse> request = autoRetry.Request;

				Status = request.Request.Status;

				if (request.IsSuccessful)
				{
					// IsSuccessful is set for any successful call, but the response is kept only
					// when it reports its own success. CleanupFinished is true only if at least
					// one node reward came back. For example, two nodes sent and zero rewards
					// returned leaves it false while CleanResponse is still set.
					if(autoRetry.Request.Data != null && autoRetry.Request.Data.IsSuccessful)
					{
						m_cleanResponse = autoRetry.Request.Data;
						CleanupFinished = m_cleanResponse.NodeRewards.Count > 0;
					}

					IsSuccessful = true;
				}

				yield break;
			}
		}

		public class MapNodeStartFinish : ServiceRequest
		{
			private MapNode m_node;
			private bool m_start;

			public MapNodeStartFinish(MapNode node, bool start) 
				: base()
			{
				m_node = node;
				m_start = start;
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				MapDatabase mapDatabase = MapDatabase.Instance;
				MapService mapService = OnlineServiceManager.Instance.GetService<MapService>();

				AutoRetryRequestHandler<ServerPlayerMap.Node> autoRetry;

				// The flag picks which MapService call the retry lambda makes on each attempt;
				// both calls return the server's node.
				if(m_start)
				{
					autoRetry = AutoRetryRequest.Create(() => 
					{
						return mapService.NodeStart(m_node.Number);
					});
				}
				else
				{
					autoRetry = AutoRetryRequest.Create(() => 
					{
						return mapService.NodeFinish(m_node.Number);
					});
				}

				yield return autoRetry.Execute(false, false, "QUIT");

				AsyncMMOperation<ServerPlayerMap.Node> request = autoRetry.Request;

				Status = request.Request.Status;
				// On success the caller's MapNode object is updated in place, so every holder of
				// that reference sees the server's node state.
				if (request.IsSuccessful)
				{
					// For fresh catches
					m_node.UpdateFrom(request.Data);

					IsSuccessful = true;
				}

				yield break;
			}
		}

		public class MapCityStart : ServiceRequest
		{
			private MapCity m_city;

			public MapCityStart(MapCity city)
				: base()
			{
				m_city = city;
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				MapService mapService = OnlineServiceManager.Instance.GetService<MapService>();
				AsyncMMOperation<bool> request = mapService.CityStart(1);
				yield return request.Wait();

				Status = request.Request.Status;
				if (request.IsSuccessful)
				{
					IsSuccessful = true;
				}

				yield break;
			}
		}

		public class MapCityGo : ServiceRequest
		{
			int m_index;

			private MapDifficulty m_difficulty;

			public MapCityGo(int index, MapDifficulty difficulty)
				: base()
			{
				m_index = index;
				m_difficulty = difficulty;
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				MapService mapService = OnlineServiceManager.Instance.GetService<MapService>();
				// The index and difficulty are passed on as given, with no range check here.
				AsyncMMOperation<bool> request = mapService.CityGo(m_index, m_difficulty);
				yield return request.Wait();

				Status = request.Request.Status;
				if (request.IsSuccessful)
				{
					IsSuccessful = true;
				}

				yield break;
			}
		}
	}
}
