/*
 * Holds data built from server data trees for event messages and raid state. Each static loader
 * reads fixed short keys with Helpers.TryGetTypedValue. Message, EventMessage and RaidEventContext
 * always return an object and do not check whether any key was found, whereas RaidAttacker.Create
 * returns null unless all its keys are present. EventMessage reuses Message's loader on the same
 * tree, and RaidEventContext embeds a RaidAttacker whose presence decides UnderAttack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MM.Online.Models;

namespace MM.Online {
	public class Message
	{
		public long Id;
		public string Guid;
		/// <summary>
		/// Kept as the raw value read, unlike the raid end times, which are converted to DateTime.
		/// </summary>
		public long Expires;
		public Dictionary<string, object> Data;

		//__________________________________________________________________________________________

		public static Message LoadFromDataTree( Dictionary<string, object> tree )
		{
			long id;
			Helpers.TryGetTypedValue( tree, "id", out id );

			string guid;
			Helpers.TryGetTypedValue( tree, "guid", out guid );

			long expires;
			Dictionary<string, object> data;
			Helpers.TryGetTypedValue( tree, "data", out data );
			Helpers.TryGetTypedValue (tree, "expires", out expires);

			return new Message {
				Id = id,
				Guid = guid,
				Data = data,
				Expires = expires
			};
		}
	}

	public class RaidAttacker
	{
		public RaidAttacker() {}

		public string AttackerName { get; private set; }

		public FactionType AttackerFaction { get; private set; }

		public System.DateTime AttackEnds { get; private set; }

		//__________________________________________________________________________________________

		public static RaidAttacker Create(IDictionary<string, object> data)
		{
			string name;
			int factionInt;
			long endTime;
			if (Helpers.TryGetTypedValue(data, "n", out name) && Helpers.TryGetTypedValue(data, "ft", out factionInt)
				&& Helpers.TryGetTypedValue(data, "et", out endTime))
			{
				// The "et" epoch value is converted to UTC by Helpers.EpochTimeToUTCTime, and "ft"
				// is cast straight to FactionType.
				return new RaidAttacker { AttackerName = name, AttackerFaction = (FactionType)factionInt, AttackEnds = Helpers.EpochTimeToUTCTime(endTime) };
			}

			// Any missing key gives null, which RaidEventContext reads as not under attack.
			return null;
		}
	}

	public class RaidEventContext
	{
		public RaidEventContext() {}

		public long AttackedCount { get; private set; }

		public long Material { get; private set; }

		public bool UnderAttack { get { return Attacker != null; } }

		public RaidAttacker Attacker { get; private set; }

		public int CurrentLeague { get; private set; }
		public System.DateTime EndTime { get; private set; }

		//__________________________________________________________________________________________

		public static RaidEventContext LoadFromDataTree(IDictionary<string, object> tree) 
		{
			long attackedCount;
			long material;
			long endTime;
			Helpers.TryGetTypedValue(tree, "ac", out attackedCount);
			Helpers.TryGetTypedValue(tree, "m", out material);
			Helpers.TryGetTypedValue(tree, "et", out endTime);
			int currentLeague;
			Helpers.TryGetTypedValue(tree, "lg", out currentLeague);

			// Stays null when the tree has no "attacker" entry.
			RaidAttacker attacker = null;

			IDictionary<string, object> attackerTree;
			if(Helpers.TryGetTypedValue(tree, "attacker", out attackerTree))
			{
				// An attacker tree that lacks any of its keys also yields null here.
				attacker = RaidAttacker.Create(attackerTree);
			}

			// The end time is converted from epoch to UTC just as it is for the attacker.
			return new RaidEventContext { AttackedCount = attackedCount, Material = material, EndTime = Helpers.EpochTimeToUTCTime(endTime), Attacker = attacker, CurrentLeague = currentLeague };
		}
	}

	public class EventMessage
	{
		public long Id;
		public long Type;
		public Message Message;

		//__________________________________________________________________________________________
		public static EventMessage LoadFromDataTree( Dictionary<string, object> tree )
		{
			long id;
			Helpers.TryGetTypedValue( tree, "event_id", out id );

			long type;
			Helpers.TryGetTypedValue( tree, "type", out type );

			// The message is loaded from the same tree, so its id, guid, data and expires sit
			// beside event_id and type rather than under a nested key.
			return new EventMessage {
				Id = id,
				Type = type,
				Message = MM.Online.Message.LoadFromDataTree (tree)
			};
		}
	}
}
