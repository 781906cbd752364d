/*
 * Fetches the event messages that are still active, after a login, and exposes them split into
 * user, app and alliance lists. A missing player or a failed request leaves the three lists empty
 * and IsSuccessful unset.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;

namespace MM.Online
{
    public class NonExpiredEvents : ServiceRequest
    {
        public List<EventMessage> UserEventMessages { get; private set; }
        public List<EventMessage> AppEventMessages { get; private set; }
        public List<EventMessage> AllianceEventMessages { get; private set; }

        public NonExpiredEvents()
        {
            // Empty lists let callers iterate safely even when the request fails.
            UserEventMessages = new List<EventMessage>();
            AppEventMessages = new List<EventMessage>();
            AllianceEventMessages = new List<EventMessage>();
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
            AsyncMMOperation<UserEventMessages> request = es.RequestEventUserMessages();

            yield return request.Wait();

            if (request.IsSuccessful)
            {
                // The response's own lists are assigned directly, not copied.
                UserEventMessages = request.Data.UserEvents;
                AllianceEventMessages = request.Data.AllianceEvents;
                AppEventMessages = request.Data.AppEvents;
                IsSuccessful = true;
            }
        }
    }
}
