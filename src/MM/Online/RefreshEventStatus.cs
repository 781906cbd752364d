/*
 * Fetches the server status of one limited-time event. After login it resolves the event id from
 * the locally known current events, then asks the map event service about that single id. It
 * exposes both the local event and its status data.
 */
using UnityEngine;
using System.Collections;
using MelriLor.FenbeLio;
using System.Collections.Generic;
using MelriLor.FenbeLio.Services;

namespace MM.Online
{
    public class RefreshEventStatus : ServiceRequest
    {
        int m_eventID;

        public RefreshEventStatus(int eventID)
        {
            m_eventID = eventID;
        }

        public MapEventService.MapEventStatusResult.StatusData StatusData;
        public LimitedTimeEvent FenbeLioEvent;

        protected override IEnumerator ProcessRequest()
        {
            var loginRequest = MonsterMasterUser.Login();
            yield return loginRequest;

            if(loginRequest.Player == null)
            {
                yield break;
            }

            LimitedTimeEventService eventService = CoreObjectManager.ServiceManager.GetService<LimitedTimeEventService>();
            // An id not among the current events ends the request before any server call, so
            // FenbeLioEvent stays null and IsSuccessful stays false.
            if(!eventService.CurrentEvents.TryGetValue(m_eventID, out FenbeLioEvent))
            {
                yield break;
            }

            List<int> eventIDs = new List<int>(){m_eventID};
            var mapEventService = OnlineServiceManager.Instance.GetService<MapEventService>();
            var statusRequest = mapEventService.Status(eventIDs);
            yield return statusRequest.Wait();
            // Status is copied from the server request before checking success, so callers can
            // read it even when the call failed.
            Status = statusRequest.Request.Status;
            
            if(statusRequest.IsSuccessful)
            {
                // IsSuccessful is true only when the response holds an entry for this event id.
                IsSuccessful = statusRequest.Data.MapEventStatus.TryGetValue(m_eventID, out StatusData);
            }
        }
    }
}
