/*
 * Buys an alliance raid shield as a yieldable request. It logs in first and stops if no player
 * comes back. Otherwise it calls the battle service and sets IsSuccessful only when that call
 * succeeds and returns data.
 */
using MM.Online;

using MelriLor.FenbeLio.Services;
using System.Collections;
using UnityEngine;


namespace MM.Online
{
    public class RaidBuyDefenseShield : ServiceRequest
    {
        public RaidBuyDefenseShield()
        {
        }

        protected override IEnumerator ProcessRequest()
        {

            LoginMMServer loginRequest = MonsterMasterUser.Login(null, null);
            yield return loginRequest;
            if(loginRequest.Player == null)
            {
                yield break;
            }

            BattleService bs = OnlineServiceManager.Instance.GetService<BattleService>();

            var request = bs.AllianceBuyRaidShield();
            yield return request.Wait();

            if (request.IsSuccessful && request.Data != null)
            {
                IsSuccessful = true;
            }

        }

    }
}
