/*
 * Fetches the alliance leaderboards for the user and copies the current and previous rankings and
 * the alliance's own entries onto this request. It logs in, calls AllianceService, copies Status,
 * and treats any non-null data as success. It then writes the current rank into PlayerState and
 * passes the whole response to PlayerState's alliance.
 */
using MM.Online;
using MM.Online.Models;

using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MM.Online.Requests
{
    public class AllianceLeaderboardRequest : ServiceRequest
    {
        public AllianceLeaderboardRequest()
        { 
            // Before a fetch succeeds, both lists are empty rather than null. After one, they hold
            // whatever the response carries.
            CurrentLeaderboard = new List<ServerAllianceRank>();
            PreviousLeaderboard = new List<ServerAllianceRank>();
        }

        public List<ServerAllianceRank> CurrentLeaderboard
        {
            get;
            set;
        }

        public List<ServerAllianceRank> PreviousLeaderboard
        {
            get;
            set;
        }

        public ServerAllianceRank AllianceCurrent
        {
            get;
            set;
        }

        public ServerAllianceRank AlliancePrevious
        {
            get;
            set;
        }

        protected override IEnumerator ProcessRequest()
        {
            yield return TryLogin();

            AllianceService allianceService = OnlineServiceManager.Instance.GetService<AllianceService>();

            var request = allianceService.GetAllianceLeaderboardForUser();
            yield return request.Wait();

            Status = request.Request.Status;

            // Success depends only on data being present, not on the request's own success flag.
            if (request.Data != null)
            {
                IsSuccessful = true;

                CurrentLeaderboard = request.Data.Current;   
                PreviousLeaderboard = request.Data.Previous;

                AllianceCurrent = request.Data.AllianceCurrent;

                if(AllianceCurrent != null)
                {
                    // The rank is written only when the response includes the alliance's current
                    // entry. Otherwise the stored rank keeps its old value.
                    Singleton<PlayerState>.Instance.Alliance.AllianceRank = AllianceCurrent.Rank;
                }

                AlliancePrevious = request.Data.AlliancePrevious;
                Singleton<PlayerState>.Instance.Alliance.OnLeaderboards(request.Data);
            }
        }
    }
}
