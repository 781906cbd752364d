/*
 * A small leaderboard row that adds nothing to the base row.
 */
using MM.Online;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;
public class AllianceLeaderboardEntrySmall : AllianceLeaderboardEntry
{
}
