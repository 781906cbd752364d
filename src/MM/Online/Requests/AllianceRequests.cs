/*
 * Builds and runs alliance server requests. AllianceRequest is a set of factory methods that only
 * construct request objects. Each shown ServiceRequest subclass runs a ProcessRequest coroutine:
 * log in through MonsterMasterUser.Login, stop early when no player comes back, fetch
 * AllianceService from OnlineServiceManager.Instance, and wait on one service operation.
 * Afterwards it copies that operation's Status and sets IsSuccessful. OnlineServiceManager must be
 * Ready, because GetService returns null until AddServices has registered the alliance service.
 */
namespace MM.Online.Requests
{
    using System.Collections;
    using System.Collections.Generic;
    using Definitions;
    using Models;
    using UnityEngine;

    public static class AllianceRequest
    {
        /// <summary>
        /// Members are left out unless withMembers is true.
        /// </summary>
        public static GetUserAllianceRequest GetUserAlliance(bool withMembers = false)
        {
            return new GetUserAllianceRequest(withMembers);
        }

        public static GetMembers GetMembers()
        {
            return new GetMembers();
        }

        public static JoinSearchRequest SearchAllianceByKeyword(string keyword)
        {
            return new JoinSearchRequest(keyword);
        }

        public static JoinApply ApplyToJoin(long allianceId)
        {
            return new JoinApply(allianceId);
        }

        public static JoinRandomAllianceRequest JoinRandomAllianceRequest()
        {
            return new JoinRandomAllianceRequest();
        }

        public static LeaveAllianceRequest LeaveAlliance()
        {
            return new LeaveAllianceRequest();
        }

        public static PromoteMember PromoteMember(long userId)
        {
            return new PromoteMember(userId);
        }

        public static DemoteMember DemoteMember(long userId)
        {
            return new DemoteMember(userId);
        }

        public static KickMember KickMember(long userId)
        {
            return new KickMember(userId);
        }

        public static CreateAllianceRequest CreateNewAlliance(string name, FactionType factionType, string description, bool inviteOn, bool free)
        {
            return new CreateAllianceRequest(name, factionType, description, inviteOn, free);
        }

        public static RetrieveRaidDefenceTeams RetrieveRaidDefenceTeams()
        {
            return new RetrieveRaidDefenceTeams();
        }

        public static ConfirmUserDefenseTeam ConfirmDefenseSelection(List<MonsterDefinition> selection)
        {
            return new ConfirmUserDefenseTeam(selection);
        }

        /// <summary>
        /// The caller's expected cost is passed through unchanged.
        /// </summary>
        public static BuyAllianceXPRequest BuyAllianceXP(Definitions.CurrencyType currencyType, int expectedCost)
        {
            return new BuyAllianceXPRequest(currencyType, expectedCost);
        }

        public static FetchAllianceXPCostsRequest FetchXPLevelingCosts()
        {
            return new FetchAllianceXPCostsRequest();
        }

        public static AllianceXPLeaderboardRequest AllianceXPLeaderboardFetch()
        {
            return new AllianceXPLeaderboardRequest();
        }

        /// <summary>
        /// All three settings are sent together.
        /// </summary>
        public static SaveAllianceSettings SaveAllianceSettings(string newAnnouncement, int newMemberLevelCap, bool acceptMembers)
        {
            return new SaveAllianceSettings(newAnnouncement, newMemberLevelCap, acceptMembers);
        }
    }

    public class GetUserAllianceRequest : ServiceRequest
    {
        private bool m_withMembers;

        public GetUserAllianceRequest(bool withMembers)
            : base()
        {
            this.m_withMembers = withMembers;
        }

        public System.DateTime ExpirationTime { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            // Without a player the coroutine ends before Status or IsSuccessful is assigned.
            if (playerRequest.Player == null)
            {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            // A lambda is given rather than an operation, so each attempt issues a fresh
            // RequestUserAlliance call.
            AutoRetryRequestHandler<bool> autoRetry = AutoRetryRequest.Create<bool>(() =>
            {
                return allianceService.RequestUserAlliance(this.m_withMembers);
            });
            yield return autoRetry.Execute(true, true, "CANCEL", false, null);

            // Read after Execute finishes, so it holds the last attempt's operation.
            AsyncMMOperation<bool> request = autoRetry.Request;

            this.Status = request.Request.Status;
            if (request.IsSuccessful)
            {
                this.IsSuccessful = true;
            }
        }
    }

    public class GetMembers : ServiceRequest
    {
        public GetMembers()
            : base()
        {
        }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null)
            {
                yield break;
            }

            // Cleared before the fetch, so if the fetch fails the player's member list is left
            // empty rather than stale.
            playerRequest.Player.Alliance.AllianceMembers.Clear();

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            AsyncMMOperation<ServerResponse> request = allianceService.GetAllianceMembers();
            yield return request.Wait();

            this.Status = request.Request.Status;
            if (request.IsSuccessful)
            {
                this.IsSuccessful = true;
            }
        }
    }

    public class LeaveAllianceRequest : ServiceRequest
    {
        public LeaveAllianceRequest()
            : base()
        {
        }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null)
            {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            AsyncMMOperation<ServerResponse> request = allianceService.LeaveAlliance();
            yield return request.Wait();

            this.Status = request.Request.Status;
            if (request.IsSuccessful)
            {
                // Local alliance state changes only after the server confirms the leave.
                playerRequest.Player.Alliance.OnLeaveAlliance();

                this.IsSuccessful = true;
            }
        }
    }

    public class CreateAllianceRequest : ServiceRequest
    {
        private string m_name = string.Empty;
        private string m_description = string.Empty;
        private bool m_inviteOn = true;
        private bool m_freeCreate = false;
        private FactionType m_factionType;

        /// <summary>
        /// freeCreate defaults to false, but the AllianceRequest factory always passes it
        /// explicitly.
        /// </summary>
        public CreateAllianceRequest(string name, FactionType factionType, string description, bool inviteOn, bool freeCreate=false)
            : base()
        {
            this.m_name = name;
            this.m_description = description;
            this.m_inviteOn = inviteOn;
            this.m_factionType = factionType;
            this.m_freeCreate = freeCreate;
        }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null)
            {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
            // A player already in an alliance gets no server call, and Status stays unassigned.
            if (allianceService.CurrentAlliance != null)
            {
                // you are already in an alliance
                yield break;
            }

            AsyncMMOperation<ServerResponse> createRequest = allianceService.CreateAlliance(this.m_name, this.m_factionType, this.m_description, this.m_inviteOn, this.m_freeCreate);
            yield return createRequest.Wait();

            this.Status = createRequest.Request.Status;
            if (createRequest.IsSuccessful)
            {
                this.IsSuccessful = true;
            }
        }
    }

    public class JoinSearchRequest : ServiceRequest
    {
        private string m_searchKeyword = string.Empty;

        public JoinSearchRequest(string keyword)
        {
            // Created up front so Alliances is never null, even when the search fails.
            this.Alliances = new List<ServerAlliance>();

            this.m_searchKeyword = keyword;
        }

        public List<ServerAlliance> Alliances { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null)
            {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            AsyncMMOperation<AllianceService.AllianceSearchResult> searchRequest = allianceService.SearchAllianceByName(this.m_searchKeyword);
            yield return searchRequest.Wait();

            this.Status = searchRequest.Request.Status;
            // Success depends on whether search data came back, not on the operation's
            // IsSuccessful.
            if (searchRequest.Data != null)
            {
                this.IsSuccessful = true;
                // Results are appended, so running the same instance again adds duplicates to
                // earlier results.
                this.Alliances.AddRange(searchRequest.Data.Alliances);
            }
        }
    }

    public class JoinRandomAllianceRequest : ServiceRequest
    {
        public JoinRandomAllianceRequest()
            : base()
        {
            this.Alliances = new List<ServerAlliance>();
        }

        public List<ServerAlliance> Alliances { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null)
            {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            AsyncMMOperation<ServerResponse> request = allianceService.JoinRandomAlliance();
            yield return request.Wait();

            this.Status = request.Request.Status;
            // Only the status and flag are recorded here.
            if (request.IsSuccessful)
            {
                this.IsSuccessful = true;
            }
        }
    }
}
