/*
 * Holds a key-value store for the current user. It lives in memory, is loaded from PlayerPrefs at
 * Start, and is saved back only by StoreLocalDataLocally or a successful Synchronise; Set and
 * Delete change memory alone. Synchronise sends a snapshot to the backend. On success it replaces
 * the local store with the server's "data" reply and records the outcome in CurrentSyncState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// Small values kept for the user: read and written locally, stored on the device, and copied to the backend by Synchronise.
	/// </summary>
	public class PrivateUserStateService : OnlineService
	{
		public enum SyncState
		{
			None,
			Synchronised,
			TookServerState,
			Failed
		}

		public delegate void SynchroniseFinished(bool success, SyncState currentSyncState, Dictionary<string, object> localData, Dictionary<string, object> serverData);

		private const string c_localKey = "fl.private_user_state";

		private UserService m_userService;
		private Dictionary<string, object> m_data = new Dictionary<string, object>();

		protected override string ServiceURLName { get { return "state"; } }
		protected override string ServiceVersionString { get { return "v1"; } }

		public SyncState CurrentSyncState { get; private set; }

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			this.m_userService = serviceManager.GetService<UserService>();
			// A missing pref parses as "{}". A stored value that does not parse to a
			// Dictionary<string, object> leaves an empty store.
			this.m_data = WebCall.ParseJson(PlayerPrefs.GetString(c_localKey, "{}")) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}

		public object GetUserStateData(string key)
		{
			object value;
			this.m_data.TryGetValue(key, out value);
			return value;
		}

		public void SetUserStateData(string key, object value)
		{
			this.m_data[key] = value;
		}

		public void DeleteUserStateData(string key)
		{
			this.m_data.Remove(key);
		}

		public void StoreLocalDataLocally()
		{
			PlayerPrefs.SetString(c_localKey, WebCall.ToJson(this.m_data));
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Sends the local state to the backend. With takeServerState the backend's copy replaces the local one instead.
		/// </summary>
		public AsyncFenbeLioOperation<bool> Synchronise(SynchroniseFinished onFinished = null, bool takeServerState = false)
		{
			Request request = new Request(this.GetServiceURL("sync"), this.m_userService.CurrentUser);
			AsyncFenbeLioOperation<bool> op = new AsyncFenbeLioOperation<bool>(request);
			// A copy is sent, so local edits made during the request do not change the payload,
			// and onFinished receives the state as it was sent.
			Dictionary<string, object> local = new Dictionary<string, object>(this.m_data);
			request.SetArgument("data", local);
			request.SetArgument("take_server", takeServerState);
			request.SetCompleteCallback((r) =>
			{
				Dictionary<string, object> server = null;
				// Success needs both a successful request and a "data" object in the reply; a
				// reply without one counts as failed.
				bool success = r.IsSuccessful && r.ResponseData.TryGetTypedValue("data", out server);
				if (success)
				{
					// Local edits made while the request was in flight are overwritten by the
					// server's data, which is then saved to PlayerPrefs at once.
					this.m_data = new Dictionary<string, object>(server);
					this.StoreLocalDataLocally();
					this.CurrentSyncState = takeServerState ? SyncState.TookServerState : SyncState.Synchronised;
				}
				else
				{
					this.CurrentSyncState = SyncState.Failed;
				}

				op.Complete(success);
				if (onFinished != null)
				{
					// server is null whenever the sync failed.
					onFinished(success, this.CurrentSyncState, local, server);
				}
			});
			this.m_requestManager.SendRequest(request);
			return op;
		}
	}
}
