/*
 * Logs in, then asks the event service for event reward messages and exposes them as Rewards.
 */
using System.Collections;
using System.Collections.Generic;

namespace MM.Online
{
    public class RefreshEventRewards : ServiceRequest
    {
        public List<Message> Rewards { get; private set; }

        public RefreshEventRewards()
        {
        }

        protected override IEnumerator ProcessRequest()
        {

            LoginMMServer loginRequest = MonsterMasterUser.Login();
            yield return loginRequest;

            if (loginRequest.Player == null)
            {
                yield break;
            }

            EventService es = OnlineServiceManager.Instance.GetService<EventService>();
            AsyncMMOperation<UserEventRewards> request = es.RequestEventRewards();

            yield return request.Wait();

            // Status is copied before the success check, so a failed call still reports the server
            // status. Rewards stays null on failure.
            Status = request.Request.Status;
            if (request.IsSuccessful)
            {
                Rewards = request.Data.RewardMessages;
                IsSuccessful = true;
            }
        }
    }
}
