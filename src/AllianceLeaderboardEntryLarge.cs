/*
 * A large leaderboard row that runs the base fill and then halves its sigil's scale.
 */
using MM.Online;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class AllianceLeaderboardEntryLarge : AllianceLeaderboardEntry
{
    public override void Initialise(int rank, int level, string name, long arcValue, FactionType factionType)
    {
        base.Initialise(rank, level, name, arcValue, factionType);

        // The scale is multiplied, not set, so a prefab scale of 1 becomes 0.5 after one call.
        m_sigilNode.gameObject.transform.localScale *= 0.5f;
    }
}
