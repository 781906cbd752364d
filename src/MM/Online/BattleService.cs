/*
 * Sends battle and alliance raid requests to the game server and turns each reply into a typed
 * result on an AsyncMMOperation. Every public method builds a Request for the current user, sets
 * its arguments, attaches a completion callback and hands it to the request manager, then returns
 * the operation at once so the caller can wait on it. When a reply succeeds, most callbacks first
 * pass it to MessageDispatcher and then parse its data tree. When it fails, they complete with
 * null, false or an unfilled result object, depending on the method. Start must run before any
 * request, because it sets the user and player services that the requests and parsers read.
 */
using UnityEngine;
using MelriLor;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MM.Online.Models;
using MelriLor.Core;

namespace MM.Online
{
	public class BattleService : MMService
	{
		/// <summary>
		/// Supplies CurrentUser for every request. It is fetched from
		/// CoreObjectManager.ServiceManager rather than from the serviceManager passed to Start.
		/// </summary>
		private UserService			m_userService;

		private AllianceService m_allianceService;
		/// <summary>
		/// Its Player.Monsters list is handed to ServerBattleResult, ServerRaidBattleResult and
		/// AllianceRaidAttackReport when they are built from a reply.
		/// </summary>
		private PlayerService 	m_playerService;

		//__________________________________________________________________________________________

		public BattleService()
		:	base()
		{
		}

		//__________________________________________________________________________________________

		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);

			m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();

			m_allianceService = serviceManager.GetService<AllianceService>();
			m_playerService = serviceManager.GetService<PlayerService>();
		}

		//__________________________________________________________________________________________

		public AsyncMMOperation<StartBattle> StartBattleRequest(List<ServerMonster> playerMonsters, int mapNodeNumber, Definitions.HelperType helperType)
		{
			// Maps the helper enum to the string sent to the server: Friend gives "friend",
			// Alliance gives "alliance" and Mercenary gives "mercenary". Any other value falls
			// through to "none".
			var helperTypeStr = helperType == Definitions.HelperType.Friend ? "friend" :
				(helperType == Definitions.HelperType.Alliance ? "alliance" : 
					(helperType == Definitions.HelperType.Mercenary ? "mercenary" : "none"));

			var request = new Request("/mm/battle/begin", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<StartBattle>(request);

			request.SetArgument("node", mapNodeNumber);
			// Here the monsters are sent as ids only, while the wave and submit calls send id and
			// health pairs.
			request.SetArgument("player_monster_ids", OnlineHelper.ToMonsterIdList(playerMonsters));
			request.SetArgument("helper_type", helperTypeStr);

			// The handler receives the captured request and op; OnStartBattleComplete shows how
			// the battle state is read.
			request.SetCompleteCallback(r => OnStartBattleComplete(request, op));

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<WaveCompleteResult> WaveCompleteRequest(List<ServerMonster> playerMonsters, bool won, bool is_boss)
		{
			var request = new Request("/mm/battle/complete_wave", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<WaveCompleteResult>(request);

			// Each player monster goes up with its current health so the server can apply the
			// wave's outcome.
			request.SetArgument("player_monsters", OnlineHelper.ToIdHealthPair(playerMonsters));
			request.SetArgument("won", won);
			request.SetArgument("is_boss", is_boss);

			// OnSubmitWaveComplete does not forward this reply to MessageDispatcher, so the
			// updated monsters come back through the result instead of being dispatched.
			request.SetCompleteCallback(r => OnSubmitWaveComplete(request, op));

			m_requestManager.Post(request);

			return op;
		}

		//__________________________________________________________________________________________

		public AsyncMMOperation<CaptureResult> EndBattleGacha(bool isHighChance, Action<CaptureResult> callback = null)
		{
			var request = new Request("/mm/battle/roll_gacha", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<CaptureResult>(request);

			request.SetArgument("is_high_chance", isHighChance);
			// EndBattleGachaComplete picks between a monster (with optional shards) and an
			// artefact, depending on which keys the reply holds.
			request.SetCompleteCallback(r => EndBattleGachaComplete(request, op));

			m_requestManager.Post(request);

			return op;
		}

		/// <summary>
		/// Completes with true only when the reply succeeded and carried data. Any other outcome
		/// gives false, with no error detail.
		/// </summary>
		public AsyncMMOperation<bool> ReviveRetryBattle(int maxHealth)
		{
			var request = new Request("/mm/battle/revive", m_userService.CurrentUser, Request.Type.POST);
			request.SetArgument("max_health", maxHealth);

			var op = new AsyncMMOperation<bool>(request);
			request.SetCompleteCallback((r) => 
				{
					var success = false;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						// The reply is dispatched before op.Complete, so anything the dispatcher
						// triggers starts before the operation reports done.
						MessageDispatcher.Instance.OnMessageReceived(request);
						success = true;
					}

					op.Complete(success);
				});

			m_requestManager.Post(request);
			return op;
		}

		/// <summary>
		/// eventMessageId defaults to 0 and is sent unchanged.
		/// </summary>
		public AsyncMMOperation<ServerBattleResult> SubmitBattleResult(List<ServerMonster> playerMonsters, long eventMessageId = 0)
		{
			var request = new Request("/mm/battle/submit", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<ServerBattleResult>(request);

			request.SetArgument("player_monsters", OnlineHelper.ToIdHealthPair(playerMonsters));
			request.SetArgument("event_message_id", eventMessageId);

			// The same handler serves RaidTeamWithdraw. Both complete with null on failure, so
			// callers must check for null rather than a Success flag.
			request.SetCompleteCallback(r => OnSubmitComplete(request, op));

			m_requestManager.Post(request);

			return op;
		}

		/// <summary>
		/// Sends the id and health pairs for both sides, plus whether the raid timer ran out.
		/// </summary>
		public AsyncMMOperation<ServerRaidBattleResult> SubmitRaidBattle(List<ServerMonster> playerMonsters, List<ServerMonster> defenderMonsters, bool outOfTime)
		{
			var request = new Request("/mm/battle/raid/submit", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<ServerRaidBattleResult>(request);

			request.SetArgument("player_monsters", OnlineHelper.ToIdHealthPair(playerMonsters));
			request.SetArgument("opponent_monsters", OnlineHelper.ToIdHealthPair(defenderMonsters));
			request.SetArgument("out_of_time", outOfTime);

			request.SetCompleteCallback(
				r => 
				{
					// Stays null unless the reply succeeded and carried data.
					ServerRaidBattleResult battleResult = null;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						// The result is built against the player's monsters from m_playerService.
						battleResult = ServerRaidBattleResult.Create(request.ResponseData, m_playerService.Player.Monsters);
					}

					op.Complete(battleResult);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<RaidAttackAlliance> RaidAttackStart(long defenderId)
		{
			var request = new Request("/mm/battle/raid/start", m_userService.CurrentUser, Request.Type.POST);
			// Unlike the other methods, the operation is created with null instead of this
			// Request.
			var op = new AsyncMMOperation<RaidAttackAlliance>(null);

			request.SetArgument("opponent_id", defenderId);

			request.SetCompleteCallback(r =>	{
					var raidAttackResult = new RaidAttackAlliance();
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						IDictionary<string,object> battleReport;
						// Success is set even when the reply has no "report" key; in that case
						// Report is left as the new object had it.
						if (Helpers.TryGetTypedValue(r.ResponseData, "report", out battleReport))
						{
							raidAttackResult.Report = AllianceRaidAttackReport.CreateFromDataTree(battleReport);
						}
						raidAttackResult.Success = true;
					}
					op.Complete(raidAttackResult);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<ServerResponse> RaidTeamSelect(List<ServerMonster> team)
		{
			var request = new Request("/mm/battle/raid/team_select", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<ServerResponse>(request);

			request.SetArgument("team", OnlineHelper.ToMonsterIdList(team));

			request.SetCompleteCallback(r =>	{
					// Starts without Success; only a successful reply with data sets it to true.
					var result = new ServerResponse(null);
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						result.Success = true;
					}
					else if (r.Status.MMServerError == Error.RaidExpiredOrInvalid)
					{
						// An expired or invalid raid is still forwarded to MessageDispatcher, but
						// the result keeps Success unset, so the caller sees a failure.
						MessageDispatcher.Instance.OnMessageReceived(r);
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<ServerResponse> AllianceBuyRaidShield()
		{
			var request = new Request("/mm/battle/raid/buy_shield", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<ServerResponse>(request);

			request.SetCompleteCallback(r =>	{
					// Null on any failure. On success the whole reply is wrapped in a
					// ServerResponse.
					ServerResponse result = null;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						result = new ServerResponse(r);
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<ServerBattleResult> RaidTeamWithdraw()
		{
			var request = new Request("/mm/battle/raid/team_withdraw", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<ServerBattleResult>(request);

			// Withdrawing the team yields a ServerBattleResult through the same handler as
			// SubmitBattleResult.
			request.SetCompleteCallback(r => OnSubmitComplete(request, op));

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<AllianceRaidAttackReport> ClaimRaidAttackReport()
		{
			var request = new Request("/mm/battle/raid/report/end_report", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<AllianceRaidAttackReport>(request);

			request.SetCompleteCallback(r => 
				{
					AllianceRaidAttackReport raidReport = null;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						// The attack report is built against the player's monsters.
						raidReport = AllianceRaidAttackReport.CreateFromDataTree(r.ResponseData, m_playerService.Player.Monsters);
					}
					op.Complete(raidReport);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<AllianceRaidDefenseReport> RaidGetLatestDefenseReport()
		{
			var request = new Request("/mm/battle/raid/report/defense", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<AllianceRaidDefenseReport>(request);

			request.SetCompleteCallback(r => 
				{
					AllianceRaidDefenseReport raidReport = null;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						// Unlike the attack report, the defense report is built from the reply
						// alone, without the player's monsters.
						raidReport = AllianceRaidDefenseReport.CreateFromDataTree(r.ResponseData);
					}
					op.Complete(raidReport);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<RaidOpponentsResult> RaidOpponentFind()
		{
			var request = new Request("/mm/battle/raid/opponent_find", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<RaidOpponentsResult>(request);

			request.SetCompleteCallback(
				r =>	{
					RaidOpponentsResult result = null;
					if (r.IsSuccessful && r.ResponseData != null)
					{
						// This success path does not dispatch the reply; it returns only the
						// parsed opponents, Success and the status.
						result = RaidOpponentsResult.Create(r.ResponseData);
						result.Success = true;
						result.RequestStatus = r.Status;
					}
					else if (r.Status.MMServerError == Error.RaidExpiredOrInvalid)
					{
						// For an expired or invalid raid the reply is dispatched, but the result
						// stays null.
						MessageDispatcher.Instance.OnMessageReceived(r);
					}

					op.Complete(result);
				});

			// Sent with the manager's Get call, as FindAllianceBattle is.
			m_requestManager.Get(request);

			return op;
		}

		public AsyncMMOperation<RaidAttackOpponent>  RaidOpponentAttack(long opponent_id)
		{
			var request = new Request("/mm/battle/raid/opponent_select", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<RaidAttackOpponent>(request);

			request.SetArgument("opponent_id", opponent_id);

			request.SetCompleteCallback(r =>	{
					var result = new RaidAttackOpponent();
					// Success depends on IsSuccessful alone; the battle end time is then read from
					// "et".
					if (r.IsSuccessful)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						long battleEndTime;
						Helpers.TryGetTypedValue(r.ResponseData, "et", out battleEndTime);
						result.BattleEndTime = battleEndTime;

						result.Success = true;
					}

					op.Complete(result);
				});

			m_requestManager.Post(request);

			return op;
		}

		public AsyncMMOperation<BattleFindResult> FindAllianceBattle(FactionType factionType)
		{
			var request = new Request("/mm/battle/raid/find", m_userService.CurrentUser, Request.Type.POST);
			var op = new AsyncMMOperation<BattleFindResult>(request);

			request.SetArgument("ft", (int)factionType);

			request.SetCompleteCallback(r =>	{
					// Success and RequestStatus mirror the reply even when it fails, so the caller
					// can inspect the status.
					var battleFindResult = new BattleFindResult() { Success = r.IsSuccessful, RequestStatus = r.Status }; 
					if (r.IsSuccessful)
					{
						MessageDispatcher.Instance.OnMessageReceived(r);

						IDictionary<string,object> defender;
						
						long rawArc;
						// Both "defender" and "a" must be present, and "a" is only looked up once
						// "defender" is found. If either is missing, DefenderAlliance and RawArc
						// stay unset while Success can still be true.
						if(Helpers.TryGetTypedValue(r.ResponseData, "defender", out defender)
							&& Helpers.TryGetTypedValue(r.ResponseData, "a", out rawArc))
						{
							battleFindResult.DefenderAlliance = ServerAlliance.CreateFromDataTree(defender);
							battleFindResult.RawArc = rawArc;
						}
					}

					op.Complete(battleFindResult);
				});

			m_requestManager.Get(request);

			return op;
		}

		//Helpers so as to avoid confusing the anonymous methods in a lambda
		private void OnStartBattleComplete(Request request, AsyncMMOperation<StartBattle> op)
		{
			// Completes with a StartBattle in every case. State is filled only when the reply
			// holds a "battle" tree with an "s" value inside it; for example, a battle tree
			// holding s = 2 gives State 2.
			var startBattle = new StartBattle();
			if (request.IsSuccessful)
			{
				MessageDispatcher.Instance.OnMessageReceived(request);

				Dictionary<string,object> battle;
				long state; 
				if(Helpers.TryGetTypedValue(request.ResponseData, "battle", out battle)
					&& Helpers.TryGetTypedValue(battle, "s", out state))
				{
					startBattle.State = state;
				}
			}		

			op.Complete(startBattle);
		}

		private void OnSubmitWaveComplete(Request request, AsyncMMOperation<WaveCompleteResult> op)
		{
			var waveCompleteResult = new WaveCompleteResult();
			IList<object> monsters;
			// Needs both a successful reply and a "monsters" list; otherwise the result comes back
			// with nothing added.
			if(request.IsSuccessful && Helpers.TryGetTypedValue(request.ResponseData, "monsters", out monsters))
			{
				foreach(IDictionary<string,object> tree in monsters)
				{
					var monster = ServerMonster.CreateFromDataTree(tree);
					// Entries that ServerMonster.CreateFromDataTree turns into null are skipped.
					if(monster != null)
					{
						waveCompleteResult.UpdatedMonsters.Add(monster);
					}
				}
			}

			op.Complete(waveCompleteResult);
		}

		private void EndBattleGachaComplete(Request request, AsyncMMOperation<CaptureResult> op)
		{
			var captureResult = new CaptureResult();

			long shards;

			if (request.IsSuccessful)
			{
				MessageDispatcher.Instance.OnMessageReceived(request);

				IList<object> monsters;

				if(Helpers.TryGetTypedValue(request.ResponseData, "monsters", out monsters))
				{
					// A monster is taken only when the list has exactly one entry and that entry
					// is a dictionary. A list of two entries leaves Monster unset.
					if(monsters.Count == 1)
					{
						var tree = monsters[0] as IDictionary<string,object>;
						if(tree != null)
						{
							captureResult.Monster = ServerMonster.CreateFromDataTree(tree);
						}					
					}

					// Shards are read only in this branch and kept only when positive, so 0 or a
					// missing key leaves Shards unset.
					if(Helpers.TryGetTypedValue(request.ResponseData, "shards", out shards)
						&& shards > 0)
					{
						captureResult.Shards = shards;
					}
				}
				else
				{
					// With no monsters list, this falls back to a single artefact under the same
					// one-entry rule. A reply that holds both lists never yields an artefact.
					IList<object> artefacts;
					if(Helpers.TryGetTypedValue(request.ResponseData, "artefacts", out artefacts)
						&& artefacts.Count == 1)
					{
						var tree = artefacts[0] as IDictionary<string,object>;
						if(tree != null)
						{
							captureResult.Artefact = ServerArtefact.CreateFromDataTree(tree);
						}
					}
				}
			}

			op.Complete(captureResult);
		}

		private void OnSubmitComplete(Request request, AsyncMMOperation<ServerBattleResult> op)
		{
			ServerBattleResult result = null;
			if (request.IsSuccessful)
			{
				MessageDispatcher.Instance.OnMessageReceived(request);
				// Built against the player's monsters, as in SubmitRaidBattle.
				result = ServerBattleResult.Create(request.ResponseData, m_playerService.Player.Monsters);
			}

			op.Complete(result);
		}
	}
}
