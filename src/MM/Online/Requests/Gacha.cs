/*
 * Runs the three gacha plays and the gacha pool fetch as coroutine requests built through static
 * factories on Gacha. Each request logs in to the game server first and stops without success if
 * no player is returned. It then calls the gacha service, copies the server status, and treats a
 * non-null response payload as success. The play requests turn the payload into what the caller
 * shows: a reward list for the surplus gacha, the won monster and shard count for the monster
 * gacha, and the won artefact for the artefact gacha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MM.Online;

namespace MM.Online.Requests
{
    public static class Gacha
    {
        /// <summary>
        /// The free flag is passed unchanged to the matching gacha service call; the factories only
        /// construct requests and send nothing.
        /// </summary>
        public static PlaySocialRequest SurplusGacha(bool free)
        {
            return new PlaySocialRequest(free);
        }

        public static PlayPremiumRequest MonsterGacha(bool free)
        {
            return new PlayPremiumRequest(free);
        }

        public static PlayArtefactRequest ArtefactGacha(bool free)
        {
            return new PlayArtefactRequest(free);
        }

        public static FetchGachaPoolsRequest FetchGachaPools()
        {
            return new FetchGachaPoolsRequest();
        }

        public class PlaySocialRequest : ServiceRequest
        {
            bool m_free;
            
            /// <summary>
            /// Null until a response arrives; it then holds one entry per known reward plus an
            /// optional artefact entry.
            /// </summary>
            public List<Definitions.RewardDefinition> Rewards { get; private set; }

            public PlaySocialRequest(bool free)
            {
                m_free = free;
            }

            protected override IEnumerator ProcessRequest()
            {
                LoginMMServer playerRequest = MonsterMasterUser.Login();
                yield return playerRequest;

                if(playerRequest.Player == null)
                {
                    yield break;
                }

                GachaService gachaService = OnlineServiceManager.Instance.GetService<GachaService>();
                var gachaRequest = gachaService.PlaySurplusGacha(m_free);
                yield return gachaRequest.Wait();

                Status = gachaRequest.Request.Status;
                // Success is judged by the response payload, not by the server request's success
                // flag.
                IsSuccessful = (gachaRequest.Data != null);
                if(gachaRequest.Data != null)
                {
                    Rewards = new List<Definitions.RewardDefinition>(gachaRequest.Data.Rewards.Count);
                    for(int i = 0; i < gachaRequest.Data.Rewards.Count; ++i)
                    {
                        // Reward ids unknown to the local database give null and are left out, so
                        // Rewards can be shorter than the server list.
                        var reward = Definitions.MonstersDatabase.Instance.GetReward(gachaRequest.Data.Rewards[i].RewardIdentifier);
                        if(reward != null)
                        {
                            // A random-shard reward is replaced by a concrete one naming the
                            // monster the server returned. For example, a reward with
                            // MonsterRandomShards 5 and a returned monster of type X becomes a
                            // reward of 5 shards for X. Without a returned monster the generic
                            // reward is kept as is.
                            if(reward.MonsterRandomShards > 0 && gachaRequest.Data.Monster != null)
                            {
                                Definitions.RewardDefinition randomShardReward = new Definitions.RewardDefinition();
                                randomShardReward.MonsterIdentifier = gachaRequest.Data.Monster.Type;
                                randomShardReward.MonsterShards = reward.MonsterRandomShards;
                                Rewards.Add(randomShardReward);
                            }
                            else
                            {
                                Rewards.Add(reward);
                            }
                        }
                    }

                    // The artefact is appended after the rewards loop as its own entry, carrying
                    // only its identifier.
                    if(gachaRequest.Data.Artefact != null)
                    {
                        Definitions.RewardDefinition artefactReward = new Definitions.RewardDefinition();
                        artefactReward.ArtefactIdentifier = gachaRequest.Data.Artefact.ArtefactIdentifier;
                        Rewards.Add(artefactReward);
                    }
                }
            }
        }

        public class PlayPremiumRequest : ServiceRequest
        {
            bool m_free;
            Definitions.MonsterDefinition m_gachaMonster;

            public Definitions.MonsterDefinition Monster { get { return m_gachaMonster; } }
            public int Shards { get; private set; }

            public PlayPremiumRequest(bool free)
            {
                m_free = free;
            }

            protected override IEnumerator ProcessRequest()
            {
                LoginMMServer playerRequest = MonsterMasterUser.Login();
                yield return playerRequest;

                if(playerRequest.Player == null)
                {
                    yield break;
                }

                GachaService gachaService = OnlineServiceManager.Instance.GetService<GachaService>();
                var gachaRequest = gachaService.PlayMonsterGacha(m_free);
                yield return gachaRequest.Wait();

                Status = gachaRequest.Request.Status;
                IsSuccessful = (gachaRequest.Data != null);
                if(gachaRequest.Data != null)
                {
                    // The won monster is searched for in the player state from the earlier login,
                    // matched by the id the server returned.
                    m_gachaMonster = playerRequest.Player.Monsters.Find(m => m.Identifier == gachaRequest.Data.Monster.Id);
                    // Shards is stored from the response even when the monster lookup finds
                    // nothing.
                    Shards = gachaRequest.Data.Shards;
                }
            }
        }

        public class PlayArtefactRequest : ServiceRequest
        {
            bool m_free;
            Artefact m_artefactWon;

            public Artefact Artefact { get { return m_artefactWon; } }

            public PlayArtefactRequest(bool free)
            {
                m_free = free;
            }

            protected override IEnumerator ProcessRequest()
            {
                LoginMMServer playerRequest = MonsterMasterUser.Login();
                yield return playerRequest;

                if(playerRequest.Player == null)
                {
                    yield break;
                }

                GachaService gachaService = OnlineServiceManager.Instance.GetService<GachaService>();
                var gachaRequest = gachaService.PlayArtefactGacha(m_free);
                yield return gachaRequest.Wait();

                Status = gachaRequest.Request.Status;
                IsSuccessful = (gachaRequest.Data != null);
                if(gachaRequest.Data != null)
                {
                    PlayerState state = playerRequest.Player;
                    // The artefact is matched by identifier in the player's artefacts from the
                    // login result, rather than built from the response.
                    m_artefactWon = state.Artefacts.Find(a => a.Identifier == gachaRequest.Data.Artefact.Identifier);
                }
            }
        }

        public class FetchGachaPoolsRequest : ServiceRequest
        {
            public FetchGachaPoolsRequest()
            {
            }

            protected override IEnumerator ProcessRequest()
            {
                LoginMMServer playerRequest = MonsterMasterUser.Login();
                yield return playerRequest;

                if(playerRequest.Player == null)
                {
                    yield break;
                }

                GachaService gachaService = OnlineServiceManager.Instance.GetService<GachaService>();
                // A factory is passed instead of a started call, so the retry helper decides when
                // to start FetchGachaPools calls.
                AutoRetryRequestHandler<GachaService.GachaPoolResponse> autoRetry = AutoRetryRequest.Create(() => gachaService.FetchGachaPools());
                yield return autoRetry.Execute();

                // The result is read from the helper's Request after Execute finishes; the pool
                // data itself is not copied onto this request.
                var gachaRequest = autoRetry.Request;

                Status = gachaRequest.Request.Status;
                if(gachaRequest.Data != null)
                {
                    IsSuccessful = true;
                }
            }
        }
    }
}
