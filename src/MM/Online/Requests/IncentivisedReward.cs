/*
 * Handles incentivised rewards: refreshing a mercenary slot and claiming a gacha gift, both
 * through the gacha service with automatic retry. The gacha claim turns each reward identifier
 * from the server into a local RewardDefinition. It rewrites random-shard rewards as shards for
 * the concrete monster the server returned, and appends an artefact reward when one came back.
 */
using System.Collections.Generic;

using Definitions;
using MM.Online.Models;

namespace MM.Online.Requests
{
	public class IncentivisedReward
	{
		public class RefreshMercenarySlot : ServiceRequest
		{
			public RefreshMercenarySlot()
				: base()
			{
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				var gachaService = OnlineServiceManager.Instance.GetService<GachaService>();

				AutoRetryRequestHandler<bool> autoRetry = AutoRetryRequest.Create(() =>
				{
					return gachaService.ClaimIVIRefreshMercenarySlot();
				});

				yield return autoRetry.Execute(false, false, "QUIT");

				AsyncMMOperation<bool> request = autoRetry.Request;

				Status = request.Request.Status;
				// IsSuccessful is assigned directly from the retried call, so a failure sets it to
				// false.
				IsSuccessful = request.IsSuccessful;
			}
		}

		public static ClaimIVIGachaRewardRequest ClaimIVIGachaReward()
		{
			return new ClaimIVIGachaRewardRequest();
		}

		public static RefreshMercenarySlot ClaimRefreshMercenary()
		{
			return new RefreshMercenarySlot();
		}

		public class ClaimIVIGachaRewardRequest : ServiceRequest
		{
			public List<RewardDefinition> Rewards
			{
				get;
				private set;
			}

			public ClaimIVIGachaRewardRequest()
				: base()
			{
			}

			protected override System.Collections.IEnumerator ProcessRequest()
			{
				var playerRequest = MonsterMasterUser.Login(null, null);
				yield return playerRequest;

				if (playerRequest.Player == null)
				{
					yield break;
				}

				GachaService gachaService = OnlineServiceManager.Instance.GetService<GachaService>();

				Error[] handledErrors = new[] {Error.UnknownError,
												Error.TimeOut,
												Error.IVINoRewardsPending};

				AutoRetryRequestHandler<ServerGachaGift> autoRetry = AutoRetryRequest.Create(() =>
				{
					return gachaService.ClaimIVIGachaGift();
				});

				// The three errors listed above are passed to Execute as its handled-error set,
				// together with the CANCEL label.
				yield return autoRetry.Execute(true, true, "CANCEL", true, null, handledErrors);

				AsyncMMOperation<ServerGachaGift> request = autoRetry.Request;

				yield return request.Wait();

				// Success here is judged by returned data, not by request.IsSuccessful. Reward
				// identifiers with no entry in MonstersDatabase are dropped. Example: server
				// rewards A (unknown), B (2 random shards) and C, with a monster of type X, give a
				// list holding a 2-shard reward for X followed by C.
				if (request.Data != null)
				{
					Rewards = new List<RewardDefinition>(request.Data.Rewards.Count);
					for (int i = 0; i < request.Data.Rewards.Count; i++)
					{
						RewardDefinition reward = MonstersDatabase.Instance.GetReward(request.Data.Rewards[i].RewardIdentifier);
						if (reward != null)
						{
							// A random-shard reward with no monster in the response is added
							// unchanged.
							if (reward.MonsterRandomShards > 0 && request.Data.Monster != null)
							{
								// Convert the "random shard" back to "monster shards" now we know what the monster is.
								RewardDefinition randomShardReward = new RewardDefinition()
								{
									MonsterIdentifier = request.Data.Monster.Type,
									MonsterShards = reward.MonsterRandomShards,
								};
								Rewards.Add(randomShardReward);
							}
							else
							{
								Rewards.Add(reward);
							}
						}
					}

					// See if there is an Artefact to add too
					if (request.Data.Artefact != null)
					{
						RewardDefinition artefactReward = new RewardDefinition()
						{
							ArtefactIdentifier = request.Data.Artefact.ArtefactIdentifier,
						};

						Rewards.Add(artefactReward);
					}

					IsSuccessful = true;
				}
			}
		}
	}
}
