/*
 * Request coroutines for alliance actions: reading the user's alliance, searching, creating,
 * leaving, and reading or confirming defence teams. AllianceRequest is a factory that only
 * constructs them. Each ProcessRequest first waits for a login and stops without setting
 * IsSuccessful when no player comes back. It then calls the AllianceService and waits on the
 * operation. On success it copies the returned data into its own properties and sets IsSuccessful.
 * The defence-team requests first ensure an alliance is known by running GetUserAllianceRequest
 * when the service has none.
 */
using UnityEngine;
using System.Collections;
using MM.Online;
using MelriLor.Core;
using Definitions;
using System.Collections.Generic;
using System;

namespace MM.Online {

    /// <summary>
    /// Each method only builds a request. Nothing is sent until the caller runs it, for example by
    /// yielding it from a coroutine.
    /// </summary>
    public static class AllianceRequest {

        public static GetUserAllianceRequest GetUserAlliance() {
            return new GetUserAllianceRequest();
        }

        public static JoinSearchRequest SearchAllianceByKeyword(string keyword) {
            return new JoinSearchRequest(keyword);
        }

        public static LeaveAllianceRequest LeaveAlliance() {
            return new LeaveAllianceRequest();
        }

        public static CreateAllianceRequest CreateNewAlliance(string name, FactionType factionType, string description, bool inviteOn) {
            return new CreateAllianceRequest(name, factionType, description, inviteOn);
        }
        
        public static RetrieveVaultDefenseTeams FetchVaultDefenseTeams() {
            return new RetrieveVaultDefenseTeams();
        }
        
        public static ConfirmUserDefenseTeam ConfirmDefenseSelection(List<MonsterDefinition> selection) {
            return new ConfirmUserDefenseTeam(selection);
        }
    }

    public class GetUserAllianceRequest : ServiceRequest {

        public DateTime ExpirationTime { get; private set; }
        public AllianceRaidBattleContext RaidBattleContext { get; private set; }
        public AllianceVaultEventContext EventContext { get; private set; }
        public AllianceVault Vault { get; private set; }
        public Alliance Alliance { get; private set; }
        public List<AllianceMember> AllianceMembers { get; private set; }
        public AllianceRaidState RaidBattleState { get; private set; }

        /// <summary>
        /// The list is created up front, so AllianceMembers is empty rather than null after a
        /// failure.
        /// </summary>
        public GetUserAllianceRequest() {
            AllianceMembers = new List<AllianceMember>();
        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
            AsyncMMOperation<AllianceService.UserAllianceResponse> request = allianceService.GetUserAllianceData();
            yield return request.Wait();

            // Needs both a successful operation and non-null data before anything is copied.
            if (request.IsSuccessful && request.Data != null) {
                IsSuccessful = true;
                AllianceMembers.AddRange(request.Data.AllianceMembers);
                Alliance = request.Data.Alliance;
                Vault = request.Data.Vault;
                EventContext = request.Data.EventContext;
                RaidBattleState = request.Data.RaidBattleState;
                RaidBattleContext = request.Data.RaidBattleContext;
                // EventContext must be non-null here, or reading EndTime throws after IsSuccessful
                // has already been set.
                ExpirationTime = EventContext.EndTime;
            }
        }
    }

    public class CreateAllianceRequest : ServiceRequest {

        public long AllianceId { get; private set; }
        public AllianceVault Meta { get; private set; }

        string m_name = string.Empty;
        string m_description = string.Empty;
        bool m_inviteOn = true;
        FactionType m_factionType;

        public CreateAllianceRequest(string name, FactionType factionType, string description, bool inviteOn) {
            m_name = name;
            m_description = description;
            m_inviteOn = inviteOn;
            m_factionType = factionType;
        }

        protected override IEnumerator ProcessRequest() {
            
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;
            
            if (playerRequest.Player == null) {
                yield break;
            }
            
            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            // Creation is refused without any server call when the service already has a current
            // alliance.
            if(allianceService.CurrentAlliance != null) {
                yield break;
            }
            
            AsyncMMOperation<AllianceService.AllianceCreateData> createRequest = allianceService.CreateAlliance(m_name,
                m_factionType, m_description, m_inviteOn);
            yield return createRequest.Wait();

            if (createRequest.IsSuccessful) {
                IsSuccessful = true;
                AllianceId = createRequest.Data.AllianceId;
                Meta = createRequest.Data.Meta;
            }
        }
    }

    public class JoinSearchRequest : ServiceRequest {
        public List<Alliance> Alliances { get; private set; }

        string m_searchKeyword = string.Empty;

        public JoinSearchRequest(string keyword ) {
            Alliances = new List<Alliance>();
            m_searchKeyword = keyword;
        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
            AsyncMMOperation<AllianceService.AllianceSearchResult> searchRequest = allianceService.SearchAllianceByName(m_searchKeyword);
            yield return searchRequest.Wait();

            // Success here depends only on Data being present, not on the operation's
            // IsSuccessful.
            if (searchRequest.Data != null) {
                IsSuccessful = true;
                Alliances.AddRange(searchRequest.Data.Alliances);
            }
        }
    }

    public class LeaveAllianceRequest : ServiceRequest {

        public LeaveAllianceRequest() {
        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();
            AsyncMMOperation<ServerResponse> request = allianceService.LeaveAlliance();
            yield return request.Wait();

            if (request.IsSuccessful) {
                IsSuccessful = true;
            }
        }
    }

    public class RetrieveVaultDefenseTeams : ServiceRequest {

        public List<AllianceMember> Members { get; private set; }

        public RetrieveVaultDefenseTeams() {

        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            // With no cached alliance, the user's alliance is fetched first. If the user has none,
            // the request ends unsuccessful before asking for lineups.
            if(allianceService.CurrentAlliance == null) {
                GetUserAllianceRequest allianceRequest = AllianceRequest.GetUserAlliance();
                yield return allianceRequest;

                if(allianceRequest.Alliance == null) {
                    yield break;
                }
            }

            AsyncMMOperation<AllianceService.DefenseTeamResult> request = allianceService.GetAllianceLineups();
            yield return request.Wait();

            if (request.IsSuccessful && request.Data != null) {
                IsSuccessful = true;
                // Members has no initial list, so it stays null unless this succeeds.
                Members = request.Data.AllianceMembers;
            }
        }
    }

    public class ConfirmUserDefenseTeam : ServiceRequest {

        List<ServerMonster> m_selection = new List<ServerMonster>();

        public ConfirmUserDefenseTeam(List<MonsterDefinition> selection) {
            // The selection is converted once, so later changes to the caller's list do not change
            // what is sent.
            m_selection.AddRange(OnlineHelper.ToServerMonsterList(selection));
        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            if (allianceService.CurrentAlliance == null) {
                GetUserAllianceRequest allianceRequest = AllianceRequest.GetUserAlliance();
                yield return allianceRequest;

                if (allianceRequest.Alliance == null) {
                    yield break;
                }
            }

            // Only the operation's IsSuccessful is checked; its bool Data is not read.
            AsyncMMOperation<bool> request = allianceService.ConfirmLineupSelection(m_selection);
            yield return request.Wait();

            if (request.IsSuccessful) {
                IsSuccessful = true;
            }
        }

    }

}
