/*
 * Wraps three player-service calls as coroutine requests built through static factories on Friend:
 * setting a friend helper monster, syncing all helpers, and a paid mercenary refresh. Each request
 * first logs in to the game server and stops without success when no player comes back. It then
 * runs its single call, copies the server status, and marks itself successful only if that call
 * succeeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MM.Online;

namespace MM.Online.Requests
{
    public class Friend
    {
        public Friend()
        {
        }

        /// <summary>
        /// Only constructs the request; nothing is sent until its ProcessRequest runs.
        /// </summary>
        public static FriendHelperSet SetFriendHelper(long monsterId)
        {
            return new FriendHelperSet(monsterId);
        }

        public static SyncAllHelpers SyncAllHelpers()
        {
            return new SyncAllHelpers();
        }

        public static MercenaryPaidRefresh PaidRefreshMercenary()
        {
            return new MercenaryPaidRefresh();
        }
    }

    public class FriendHelperSet : ServiceRequest
    {
        public FriendHelperSet(long monsterId)
        {
            m_monsterId = monsterId;
        }

        /// <summary>
        /// Monster id sent to the server as the helper to set.
        /// </summary>
        long m_monsterId;

        protected override IEnumerator ProcessRequest()
        {
            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;
            if (playerRequest.Player == null)
            {
                yield break;
            }
            
            PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
            var request = playerService.SetFriendHelper(m_monsterId);
            yield return request;
            // Status is copied even on failure so the caller can inspect why the call failed.
            Status = request.Request.Status;
            if(request.IsSuccessful)
            {
                IsSuccessful = true;
            }
        }
    }

    public class SyncAllHelpers : ServiceRequest
    {
        public SyncAllHelpers()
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
            
            PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
			var request = playerService.SyncAllHelpers();
			yield return request.Wait();
            // Same status-copy and success pattern as FriendHelperSet, but waiting on
            // request.Wait().
            Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
    }
    
    public class MercenaryPaidRefresh : ServiceRequest
    {
        public MercenaryPaidRefresh()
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
            
            PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
			var request = playerService.PaidMercenaryRefresh();
			yield return request.Wait();
            // Status is set whatever the result, and IsSuccessful only becomes true from the
            // request's own success flag.
            Status = request.Request.Status;
			if(request.IsSuccessful)
			{
				IsSuccessful = true;
			}
		}
    }
}
