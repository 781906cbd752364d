/*
 * Refreshes the list of limited-time events. After login it purges expired events, refreshes the
 * inbox events and requests map status for every current event id. It then pairs each non-invalid
 * status with its local event in Events.
 */
using UnityEngine;
using System.Collections;
using MelriLor.FenbeLio;
using System.Collections.Generic;
using MelriLor.FenbeLio.Services;

namespace MM.Online
{
	public class RefreshEvents : ServiceRequest
	{
        public class Event
        {
            public MapEventService.MapEventStatusResult.StatusData StatusData;
            public LimitedTimeEvent FenbeLioEvent;

            public Event(MapEventService.MapEventStatusResult.StatusData statusData, LimitedTimeEvent fenbelioEvent)
            {
                this.StatusData = statusData;
                this.FenbeLioEvent = fenbelioEvent;
            }
        }

		public RefreshEvents()
		{
			// Events starts empty, so callers never see null even when login or a server step
			// fails.
			Events = new List<Event>();
		}

		public List<Event> Events {get; private set;}

		protected override IEnumerator ProcessRequest()
		{
			var loginRequest = MonsterMasterUser.Login();
			yield return loginRequest;


			if(loginRequest.Player == null)
			{
				yield break;
			}

            LimitedTimeEventService eventService = CoreObjectManager.ServiceManager.GetService<LimitedTimeEventService>();
            eventService.PurgeAllExpiredEvents(2);
            var refreshEvents = eventService.RefreshInboxEvents();
            yield return refreshEvents.Wait();

            if(refreshEvents.IsSuccessful)
            {
                // The ids are copied into a list so the same set is used both for the status
                // request and for building Events.
                var eventIDs = new List<int>(eventService.CurrentEvents.Keys);
                var mapEventService = OnlineServiceManager.Instance.GetService<MapEventService>();
                var statusRequest = mapEventService.Status(eventIDs);
                yield return statusRequest.Wait();
                
                if(statusRequest.IsSuccessful)
                {
                    // Events is replaced only after a successful status call, with capacity for
                    // every requested id.
                    Events = new List<Event>(eventIDs.Count);
                    foreach (var eventID in eventIDs)
                    {
                        // Ids whose status is Invalid are dropped: with three current events and
                        // one Invalid status, Events ends with two entries.
                        if (statusRequest.Data.MapEventStatus[eventID].Status != MapEventService.MapEventStatusResult.StatusType.Invalid)
                        {
                            Events.Add(new Event(statusRequest.Data.MapEventStatus[eventID], eventService.CurrentEvents[eventID]));
                        }
                    }
                    IsSuccessful = true;
                }
            }
		}
	}
}
