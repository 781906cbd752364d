/*
 * Logs in, then asks the player service to sync all helpers. IsSuccessful mirrors the sync
 * operation's own result.
 */
using UnityEngine;
using System.Collections;
using MM.Online;

namespace MM.Online.Requests {

    public class FriendHelperSync : ServiceRequest {

        public FriendHelperSync() {

        }

        protected override IEnumerator ProcessRequest() {

            LoginMMServer playerRequest = MonsterMasterUser.Login();
            yield return playerRequest;

            if (playerRequest.Player == null) {
                yield break;
            }

            PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
            AsyncMMOperation<bool> request = playerService.SyncAllHelpers();
            yield return request.Wait();

            if (request.IsSuccessful) {
                IsSuccessful = true;
            }
        }
    }

}
