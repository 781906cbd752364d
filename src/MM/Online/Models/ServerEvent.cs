/*
 * Plain data holder for a timed server event with its type and extra payload data.
 */
using System;
using System.Collections.Generic;

namespace MM.Online.Models
{
	public class ServerEvent
	{
		public DateTime StartTime;
		public DateTime EndTime;
		public string EventType;
		public Dictionary<string, object> Data;
	}
}
