/*
 * Holds the state of the current alliance raid battle, read from a server data tree by
 * LoadFromDataTree under short keys. InBattle depends only on the alliance id being non-zero.
 */
using UnityEngine;
using MelriLor;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MM.Online.Models;

namespace MM.Online
{
	public class RaidBattleContext
	{
		public RaidBattleContext() 
		{

		}

		public long AllianceId { get; private set; }
		public string BattleIdentifier { get; private set; }
		public DateTime EndTime { get; private set; }
		public float BattleLength { get; private set; }
		public string OpponentName { get; private set; }
		public int OpponentsRemaining { get; private set; }
		public FactionType FactionType { get; private set; }

		/// <summary>
		/// An alliance id of 0 means not in a raid battle, whatever the other fields hold.
		/// </summary>
		public bool InBattle { get { return AllianceId != 0; } }

		public static RaidBattleContext LoadFromDataTree(IDictionary<string, object> tree)
		{
			string battleId;
			Helpers.TryGetTypedValue(tree, "uid", out battleId);

			long allianceId;
			Helpers.TryGetTypedValue(tree, "aid", out allianceId);

			long endTime;
			Helpers.TryGetTypedValue(tree, "et", out endTime);

			float length =300f;
			Helpers.TryGetTypedValue(tree, "bl", out length);

			string opponentName;
			Helpers.TryGetTypedValue(tree, "a", out opponentName);

			int factionTypeInt;
			Helpers.TryGetTypedValue(tree, "ft", out factionTypeInt);

			int opponentsRemaining = 0;
			Helpers.TryGetTypedValue(tree, "dc", out opponentsRemaining);

			// The "et" epoch value is converted to UTC, and the "ft" integer is cast to
			// FactionType.
			return new RaidBattleContext { AllianceId = allianceId, BattleIdentifier = battleId, EndTime = Helpers.EpochTimeToUTCTime(endTime), BattleLength = length, OpponentName = opponentName, OpponentsRemaining = opponentsRemaining, FactionType = (FactionType)factionTypeInt };
		}
	}
}
