/*
 * Opens the league picker with every league from AllianceDatabase. On back, it saves the chosen
 * league through SetAllianceLeague if it differs from the alliance's current one. While the
 * request runs, the back button shows a loading state, and the screen leaves through the Back
 * window trigger in both paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MM.Online;
using MM.Online.Requests;
using Definitions;

public class AllianceSetLeagueScreen : MonoBehaviour
{
    [SerializeField] private AllianceSetLeaguePopulator m_populator;
    [SerializeField] private UberButton m_backButton;
    
	void OnEnable ()
    {
        Populate();
    }

    private void Populate()
    {
        List<AllianceLeagueDefinition> leagues = new List<AllianceLeagueDefinition>();        
        // League ids run from 1 to LeagueCount inclusive, so list index 0 holds league 1, matching
        // the populator's index-plus-one numbering.
        for (int leagueIndex = 1; leagueIndex <= AllianceDatabase.Instance.LeagueCount; leagueIndex++)
        {
            leagues.Add(AllianceDatabase.Instance.GetLeague(leagueIndex));
        }

        m_populator.Init(leagues);
    }

    public void BackButtonPressed()
    {
        // Closing runs as a coroutine because saving a changed league waits on a server request.
        StartCoroutine(CloseScreen());        
    }

    IEnumerator CloseScreen()
    {
        int selectedLeague = m_populator.SelectedLeague;
        int currentLeage = (int)PlayerState.Instance.Alliance.Alliance.League;

        // Same as before so just bail out
        if (selectedLeague == currentLeage)
        {
            WindowFlow.Instance.Trigger("Back");
            yield break;
        }

        // Shows the back button as loading while the request is awaited, then sets it back to CTP
        // once the request has yielded.
        m_backButton.ButtonState = ButtonType.Loading;

        yield return new SetAllianceLeague(selectedLeague);

        m_backButton.ButtonState = ButtonType.CTP;
        WindowFlow.Instance.Trigger("Back");        
    }
}
