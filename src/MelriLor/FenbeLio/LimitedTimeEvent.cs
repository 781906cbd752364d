/*
 * A timed event read from and written back to a backend data tree, with times carried as Unix
 * seconds. An entry without a numeric id is rejected, and every other missing field gets a
 * default.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	public class LimitedTimeEvent
	{
		public int ID;
		public string Hash;
		public DateTime StartTime;
		public DateTime EndTime;
		public IDictionary<string, object> Data;

		public static LimitedTimeEvent CreateFromDataTree(IDictionary<string, object> data)
		{
			LimitedTimeEvent lte = new LimitedTimeEvent();
			if (data == null || !data.TryGetTypedValue("id", out lte.ID))
			{
				return null;
			}

			long start, end;
			IDictionary<string, object> eventData;
			data.TryGetTypedValue("hash", out lte.Hash);
			// A missing start means the event began at the epoch. A missing end means it never
			// ends and is stored as DateTime.MaxValue.
			lte.StartTime = data.TryGetTypedValue("start", out start) ? start.EpochTimeToUTCTime() : Helpers.EpochTimeStamp;
			lte.EndTime = data.TryGetTypedValue("end", out end) ? end.EpochTimeToUTCTime() : DateTime.MaxValue;
			lte.Data = data.TryGetTypedValue("data", out eventData) ? eventData : new Dictionary<string, object>();
			return lte;
		}

		public IDictionary<string, object> GenerateDataTree()
		{
			return new Dictionary<string, object>()
			{
				{ "id", this.ID },
				{ "hash", this.Hash },
				{ "start", (long)(this.StartTime - Helpers.EpochTimeStamp).TotalSeconds },
				{ "end", this.EndTime == DateTime.MaxValue ? long.MaxValue : (long)(this.EndTime - Helpers.EpochTimeStamp).TotalSeconds },
				{ "data", this.Data },
			};
		}
	}
}
