/*
 * Each time this window regains focus, tells the assigned defence team screen to refresh its
 * alliance.
 */
using UnityEngine;
using MelriLor.Core;

public class AllianceRaidDefenceCrewsScene : WindowScene
{
    public AllianceDefenseTeamScreen TeamScreen;

    public override void OnFocusGained()
    {
        base.OnFocusGained();

        if (TeamScreen != null)
        {
            TeamScreen.RefreshAlliance();
        }
    }
}
