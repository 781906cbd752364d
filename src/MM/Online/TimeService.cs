namespace MM.Online
{
    using System;
	using MelriLor.Core;

	/// <summary>
	/// Service to keep track of server time, thus the hourly counter comes from the actual server time rather than
	/// simply adding an hour to the resource get time. TIME MACHINE ANYONE?
	/// </summary>
	public class TimeService : MMService
	{
		/// <summary>
		/// Delegate to notify that the service has just synchronised.
		/// </summary>
		public event System.Action<bool, long> Synchronised;

		/// <summary>
		/// Constructor
		/// </summary>
		public TimeService() : base()
		{
		}
		
		/// <summary>
		/// Mapping of the data stored on the server.
		/// </summary>
		public enum Reliability
		{
			/// <summary>
			/// The values are ordered by trust so the code can lower reliability with "greater
			/// than" checks; keep this ordering if adding members.
			/// </summary>
			NoTime = 0,
			// Process not responding.
			TimeUnreliableDisconnected = 1,
			// Gameplay not happening or process on the background
			TimeUnreliableLostFocus = 2,
			TimeReliable = 3
		}	

		#region Time As seen from the Server
		/// <summary>
		/// Gets or sets the raw last server time.
		/// </summary>
		/// <value>The last raw server time.</value>
		public long LastServerTimeRaw { get; private set; }
		
		/// <summary>
		/// Gets the last known server time as a datetime.
		/// </summary>
		/// <value>The last server time.</value>
		public DateTime LastServerTime
        {
            get { return MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(this.LastServerTimeRaw); }
        }
        
        /// <summary>
        /// Gets or sets the server time reliability.
        /// </summary>
        /// <value>The server time reliability flags.</value>
        public Reliability ServerTimeReliability { get; private set;  }

		/// <summary>
		/// Gets the raw computed current server time.
		/// </summary>
		/// <value>The computed current server time raw.</value>
		public long ComputedCurrentServerTimeRaw
		{
			// Offset plus local seconds since epoch; with an offset of 30 and local epoch seconds
			// of 1000, this gives 1030. Before any sync the offset is 0, so this is simply local
			// time.
			get { return (long)(LocalToServerOffsetRaw + (DateTime.UtcNow - MelriLor.FenbeLio.Helpers.EpochTimeStamp).TotalSeconds); }
		}
		
		/// <summary>
		/// Gets the computed actual server time.
		/// </summary>
		/// <value>The computed current server time.</value>
		public DateTime ComputedCurrentServerTime
		{
            get { return MelriLor.FenbeLio.Helpers.EpochTimeToUTCTime(this.ComputedCurrentServerTimeRaw); }
		}

		/// <summary>
		/// Gets the local to server offset raw.
		/// </summary>
		/// <value>The local to server offset raw.</value>
		public long LocalToServerOffsetRaw { get; private set; }

		/// <summary>
		/// Gets the local to server offset as a time span.
		/// </summary>
		/// <value>The local to server offset.</value>
		public TimeSpan LocalToServerOffset
		{
			get { return TimeSpan.FromSeconds(LocalToServerOffsetRaw); }
		}

		/// <summary>
		/// Returns true when the service has sucesffullly synchronised with the server.
		/// </summary>
		/// <value><c>true</c> if synchronise successfull; otherwise, <c>false</c>.</value>
		public bool SynchroniseSuccessfull { get; set; }
		
		/// <summary>
		/// Starts the sevice
		/// </summary>
		/// <param name="requestManager">The request MANAYGER for connection.</param>
		/// <param name="serviceManager">The sevice MANAYGER.</param>
		public override void Start(MMRequestManager requestManager, OnlineServiceManager serviceManager)
		{
			base.Start (requestManager, serviceManager);
			
			// These handlers are added on every Start and never removed, so starting the service
			// twice would double every resync.
			MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;
			MelriLor.Core.NetworkState.NetworkStateChanged += OnNetworkStateChanged;
		}

		/// <summary>
		/// Synchronise this instance, by asking the server what the date is and working out via comparison
		/// what the real time is from this platform's perspective.
		/// </summary>
		public AsyncMMOperation<ServerResponse> Synchronise(bool force = false)
		{
            // An unforced call does nothing while time is reliable and returns null rather than an
            // operation, so callers must handle null.
            if (!force && this.ServerTimeReliability == Reliability.TimeReliable)
                return null;

            this.SynchroniseSuccessfull = false;

            // Time is asked without a user and without a session, so it can sync before login.
            Request request = new Request("/mm/time", null, Request.Type.POST);
		    request.RequiresSession = false;
			AsyncMMOperation<ServerResponse>	op 	= new AsyncMMOperation<ServerResponse> (request);
			request.SetCompleteCallback ((Request r) => {
				this.OnSyncCompleted(r, op);
			});
			m_requestManager.Get (request);

			return op;
		}
		#endregion

		/// <summary>
		/// Method to deal with requestion completion.
		/// </summary>
		/// <param name="request">The request the ocmpleted.</param>
		private void OnSyncCompleted(Request request, AsyncMMOperation<ServerResponse> op)
		{
			ServerResponse response = new ServerResponse(null);
			response.RequestStatus = request.Status;
			if (!request.IsSuccessful)
			{
				// Failure only ever lowers reliability to disconnected; it never raises a lower
				// state such as NoTime.
				if (this.ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
					this.ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
				if (this.Synchronised != null)
					this.Synchronised(false, 0);
				
				response.Success = false;
				op.Complete(response);
				return;
			}

			long time = 0;
			// A success without a "utc" value counts as a failed sync, with the same downgrade and
			// a zero time in the event.
			if (!MelriLor.FenbeLio.Helpers.TryGetTypedValue(request.ResponseData, "utc", out time))
			{
				if (this.ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
					this.ServerTimeReliability = Reliability.TimeUnreliableDisconnected;
				if (this.Synchronised != null)
					this.Synchronised(false, 0);
				
				response.Success = false;
				op.Complete(response);
				return;
			}

			// All good - setup the server time to match
			this.LastServerTimeRaw = time;
            // Offset is whole seconds, truncated: server 1030.0 against local 1000.7 gives 29, not
            // 30.
            this.LocalToServerOffsetRaw = (long)(LastServerTime - DateTime.UtcNow).TotalSeconds;
			this.ServerTimeReliability = Reliability.TimeReliable;
			if (this.Synchronised != null)
                Synchronised(true, this.LastServerTimeRaw);

            // The flag is only set after listeners run, so a Synchronised handler still sees it as
            // false.
            SynchroniseSuccessfull = true;

            response.Success = true;
            op.Complete(response);
		}

		/// <summary>
		/// Stop checking server time on app suspension because we should be checking it on application focus anyway.
		/// </summary>
		/// <param name="paused">If set to <c>true</c> paused.</param>
		private void OnApplicationPaused(bool paused)
		{
			// Any pause or resume drops trust to lost focus, so the unforced sync on resume is not
			// skipped by the reliable check.
			if (this.ServerTimeReliability > Reliability.TimeUnreliableLostFocus)
				this.ServerTimeReliability = Reliability.TimeUnreliableLostFocus;
			
			if (!paused)
				this.Synchronise(false);
		}
		
		/// <summary>
		/// Method to save a reference to the last server connection state as pement persistence.
		/// </summary>
		/// <param name="state">The state that has changed.</param>
		private void OnNetworkStateChanged(MelriLor.Core.NetworkState.Status state)
		{
			// I give up, fine we just assume anything that changes the network state is more unreliable than before and
			// then attempt to re-sync it.
			if (state == MelriLor.Core.NetworkState.Status.NotReachable && this.ServerTimeReliability > Reliability.TimeUnreliableDisconnected)
				this.ServerTimeReliability  = Reliability.TimeUnreliableDisconnected;
			
			// Any reachable state triggers a sync, which also runs when still reliable only if an
			// earlier change lowered it.
			if (state != MelriLor.Core.NetworkState.Status.NotReachable)
				this.Synchronise(false);
		}
	}
}
