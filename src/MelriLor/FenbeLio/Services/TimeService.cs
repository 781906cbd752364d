using System;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// The backend's view of the server clock, read from the game server's time service once it has synchronised.
	/// </summary>
	public class TimeService : OnlineService
	{
		public enum Reliability
		{
			NoTime = 0,
			TimeUnreliableDisconnected = 1,
			TimeUnreliableLostFocus = 2,
			TimeReliable = 3
		}

		protected override string ServiceURLName { get { return "time"; } }
		protected override string ServiceVersionString { get { return "v1"; } }

		public Reliability ServerTimeReliability
		{
			get { return (Reliability)(int)MM.Online.Services.TimeService.ServerTimeReliability; }
		}

		public DateTime ComputedCurrentServerTime
		{
			get { return MM.Online.Services.TimeService.ComputedCurrentServerTime; }
		}
	}
}
