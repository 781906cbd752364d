/*
 * Keeps a local cache of limited-time events keyed by event ID, loads it from key-value storage
 * when the service starts and writes it back after each purge or server fetch. A refresh splits
 * the requested IDs into cached ones, whose stored hashes are sent to the server to ask which
 * changed, and uncached ones, which are fetched in full. Changed IDs join the fetch list, and a
 * single operation object is completed with the fetched and still-valid cached events. Purging
 * removes events whose end time is older than a grace period, judged only against reliable server
 * time.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Storage;
using UnityEngine;

namespace MelriLor.FenbeLio.Services
{
	public class LimitedTimeEventService : OnlineService
	{
		protected override string ServiceURLName { get { return "event"; } }
		protected override string ServiceVersionString { get { return "v1"; } }
		
		/// <summary>
		/// The dictionary stored under this key maps each event ID, as a string, to that event's
		/// data tree serialised as JSON text.
		/// </summary>
		private const string c_lteStorageKey = "pcub.lte.all";
		
		private UserService							m_userService;
		/// <summary>
		/// Filled from storage in Start, overwritten by events parsed from server responses, and
		/// pruned by the purge methods.
		/// </summary>
		private Dictionary<int, LimitedTimeEvent>	m_events = new Dictionary<int, LimitedTimeEvent>();
		
		/// <summary>
		/// Returns the live dictionary, not a copy, so callers' changes alter the cache but reach
		/// storage only at the next store.
		/// </summary>
		public IDictionary<int, LimitedTimeEvent> CurrentEvents { get { return m_events; } }

		//--------------------------------------------------------------------------------------------------------------
		public LimitedTimeEventService() : base()
		{	
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			
			// Must be set before any refresh, because every request is built with this service's
			// current user.
			m_userService = serviceManager.GetService<UserService>();
			
			LoadEventsFromDisc();
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public void PurgeEvents(List<int> eventIds)
		{
			foreach (int id in eventIds)
			{
				m_events.Remove(id);
			}

			// Storage is rewritten even when no ID was present; IDs missing from the cache are
			// skipped by Remove.
			StoreEventsOnDisc();
		}

		//--------------------------------------------------------------------------------------------------------------
		public bool PurgeAllExpiredEvents(int withDaysGrace, HashSet<int> excluded = null)
		{
			var timeService = CoreObjectManager.ServiceManager.GetService<TimeService>();
			// Nothing is purged and false is returned unless server time is reliable, so no event
			// is judged against an uncertain clock.
			if (timeService.ServerTimeReliability != TimeService.Reliability.TimeReliable)
				return false;
			
			// IDs are collected first and removed afterwards, since removing from m_events while
			// enumerating its Values would throw.
			var toPurge = new List<int>();
			
			DateTime currentServerTime = timeService.ComputedCurrentServerTime;
			TimeSpan purgeAge = TimeSpan.FromDays(withDaysGrace);

			foreach (LimitedTimeEvent lte in m_events.Values)
			{
				if (excluded!=null && excluded.Contains(lte.ID))
					continue;

				// With 2 days' grace and a current time of day 10 at noon, the cutoff is day 8 at
				// noon; an event ending day 8 at 11:00 is purged, one ending day 8 at 13:00 is
				// kept.
				if (lte.EndTime < currentServerTime - purgeAge)
				{
					toPurge.Add(lte.ID);
				}
			}

			PurgeEvents(toPurge);
			
			return true;
		}

		//--------------------------------------------------------------------------------------------------------------
		public AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> RefreshInboxEvents(bool force = false, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
		{
			var messageService = CoreObjectManager.ServiceManager.GetService<MessagingService>();
			// Callers get null rather than an operation when the messaging service is absent, and
			// must check for it.
			if (messageService == null)
				return null;

			List<int> ids = new List<int>();	
			foreach (Message m in messageService.AllMessages)
			{
				// Only messages with a positive event ID are included; IDs repeated across
				// messages are passed on repeated.
				if (m.EventID > 0)
				{
					ids.Add(m.EventID);
				}
			}
			
			return RefreshEvents(ids, force, eventDataReceived);			
		}
		
		//--------------------------------------------------------------------------------------------------------------
		public AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> RefreshEvents(IEnumerable<int> eventIds, bool force = false, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
		{
			var cachedHashesToCheck = new List<int>();
			var uncachedEventIds = new List<int>();
			
			foreach(var id in eventIds)
			{
				// With force set, every ID is fetched in full, skipping the hash check.
				if (m_events.ContainsKey(id) && !force)
				{
					cachedHashesToCheck.Add(id);
				}
				else
				{
					uncachedEventIds.Add(id);
				}
			}
			
			// If no ID is cached, the lists go straight to a fetch, so an empty input still sends
			// a request with an empty ID list.
			if (cachedHashesToCheck.Count > 0)
			{
				return DoCacheValidationCheck(cachedHashesToCheck, uncachedEventIds, eventDataReceived);
			}
			else
			{
				return DoActualEventRefresh(uncachedEventIds, null, null, eventDataReceived);
			}
		}
		
		//--------------------------------------------------------------------------------------------------------------
		private AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> DoCacheValidationCheck(List<int> cachedHashesToCheck, List<int> uncachedEventIds, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
		{
			// Sends each cached ID as a string with its stored hash; the reply's changed_hashes
			// lists the IDs whose data differs.
			var request = new Request(GetServiceURL("hashes/valid"), m_userService.CurrentUser);
			var op = new MultiPartAsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>>(request);
		
			var hashDict = new Dictionary<string, string>();
			foreach(var id in cachedHashesToCheck)
			{
				hashDict[id.ToString()] = m_events[id].Hash;
			}
			request.SetArgument("hashes", hashDict);
		
			// Both lists are captured and mutated by the callback, so they must not be reused by
			// the caller.
			request.SetCompleteCallback((Request req) => { OnCacheResultsReceived(req, cachedHashesToCheck, uncachedEventIds, op, eventDataReceived); });
			m_requestManager.SendRequest(request);
			
			return op;
		}

		//--------------------------------------------------------------------------------------------------------------
		private AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> DoActualEventRefresh(List<int> eventIds, List<int> additionalEventsToReturn, MultiPartAsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> existingOp = null, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived = null)
		{
			var request = new Request(GetServiceURL("ids/get"), m_userService.CurrentUser);

			AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> op = null;
			if (existingOp != null)
			{
				// Appending the fetch to the existing multi-part operation lets the caller's one
				// operation cover both requests.
				existingOp.AddRequest(request);
				op = existingOp;
			}
			else
			{
				op = new AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>>(request);
			}
			
			request.SetArgument("ids", eventIds);
		
			request.SetCompleteCallback((Request req) => { OnEventsRetreived(req, additionalEventsToReturn, op, eventDataReceived); });
			m_requestManager.SendRequest(request);
			
			return op;
		}
		
		//--------------------------------------------------------------------------------------------------------------
		private void OnCacheResultsReceived(Request req, List<int> allCachedIds, List<int>idsToRequest, MultiPartAsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> op, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived)
		{
			// Get any events that the cached exchange has shown to be changed
			IList<object> changedEventIds;
			// On failure or a missing key the result is null, not empty, and the uncached IDs are
			// not fetched at all.
			if (req.IsSuccessful && Helpers.TryGetTypedValue(req.ResponseData, "changed_hashes", out changedEventIds))
			{
				foreach (var obj in changedEventIds)
				{
					// As JSON tends to Int64 rather than int we need to do some slight juggling
					if (obj is Int64 || obj is int)
					{
						// JSON numbers often arrive as Int64; converting one outside int range
						// throws.
						var id = (int)Convert.ChangeType(obj, typeof(int));
						
						// Moves a changed ID from the cached list to the fetch list, e.g. cached
						// {3,5}, uncached {7}, changed [5] gives fetch {7,5} and cached {3}.
						if (!idsToRequest.Contains(id))
						{
							idsToRequest.Add(id);
							allCachedIds.Remove(id);
						}
					}
				}
				
				// If it turns out that there are no cached items that are out of date then we can just return without
				// going back to the server.
				if (idsToRequest.Count == 0)
				{
					// We didn't get any items to refresh from the server so send back an empty list
					List<LimitedTimeEvent> data = new List<LimitedTimeEvent>();
					
					// Fetch any cached items that were reported as not changed
					foreach(int id in allCachedIds)
					{
						LimitedTimeEvent lte;
						
						if (m_events.TryGetValue(id, out lte))
						{
							data.Add(lte);
						}
					}
					
					// The operation completes before the callback runs, with only cached events
					// that the server reported unchanged.
					op.Complete(data);
					
					if (eventDataReceived != null)
					{
						eventDataReceived(data);
					}
				}
				else
				{
					// Ok, we got something we need to refetch. Do it, and make it a part of our original request
					DoActualEventRefresh(idsToRequest, allCachedIds, op, eventDataReceived);
				}
			}
			else
			{
				op.Complete(null);
				
				if (eventDataReceived != null)
				{
					eventDataReceived(null);
				}
			}
		}

		//--------------------------------------------------------------------------------------------------------------
		private void OnEventsRetreived(Request req, List<int> additonalEventsToReturn, AsyncFenbeLioOperation<IEnumerable<LimitedTimeEvent>> op, Action<IEnumerable<LimitedTimeEvent>> eventDataReceived)
		{
			// Stays null on failure, so the operation completes with null and the cached extras
			// are not added.
			List<LimitedTimeEvent> data = null;
			
			IList<object> events;
			if (req.IsSuccessful && Helpers.TryGetTypedValue(req.ResponseData, "events", out events))
			{
				data = new List<LimitedTimeEvent>();
				
				foreach (var obj in events)
				{
					if (obj is IDictionary<string, object>)
					{
						var lte = LimitedTimeEvent.CreateFromDataTree(obj as IDictionary<string, object>);
						if (lte != null)
						{
							// Entries that are not dictionaries or fail to parse are dropped
							// silently.
							data.Add(lte);
							
							// Store it in the local set as well (but only if we got back a valid result from the server)
							m_events[lte.ID] = lte;
						}
					}
				}
			}
			
			// Add any additional requested ids in that we already have in the cache
			if (additonalEventsToReturn != null && data != null)
			{
				foreach (int eventId in additonalEventsToReturn)
				{
					// Skips cached events the server already returned, so no ID appears twice in
					// the result.
					if (!data.Exists(lte => { return lte.ID == eventId; }))
					{
						LimitedTimeEvent cachedEvent;
						if (m_events.TryGetValue(eventId, out cachedEvent))
						{
							data.Add(cachedEvent);
						}
					}
				}
			}
			
			op.Complete(data);
			
			if (eventDataReceived != null)
			{
				eventDataReceived(data);
			}
			
			// Storage is rewritten after every response, including failed ones.
			StoreEventsOnDisc();
		}
		
		//--------------------------------------------------------------------------------------------------------------
		private void StoreEventsOnDisc()
		{
			// Rebuilt from scratch each time, so the stored set always mirrors m_events exactly.
			var dictionary = new Dictionary<string, string>();
			foreach (var kvp in m_events)
			{
				// JSON doesn't support integer keys, so we need to stringify ours to get it to store okay
				dictionary.Add(kvp.Key.ToString(), JSON.Serialise(kvp.Value.GenerateDataTree(), false, false));
			}

			KeyValueStorage.SetDictionary(c_lteStorageKey, dictionary);
			KeyValueStorage.TempForceSave();
		}
		
		//--------------------------------------------------------------------------------------------------------------
		private void LoadEventsFromDisc()
		{
			DictionaryValue dictionary;
			if (KeyValueStorage.TryGetKeyValue(c_lteStorageKey, out dictionary))
			{
				foreach (KeyValuePair<string, Value> kvp in dictionary)
				{
					int accountId;
					// The key is parsed as the event ID despite the variable's name; non-numeric
					// keys are skipped.
					if (int.TryParse(kvp.Key, out accountId) && kvp.Value.ToString() != null)
					{
						var lte = LimitedTimeEvent.CreateFromDataTree(JSON.Deserialise(kvp.Value.ToString()) as IDictionary<string, object>);
						// A stored entry replaces any event already cached under the same ID.
						if (lte != null)
							m_events[accountId] = lte;
					}
				}
			}
		}
	}
}
