/*
 * Runs the search for a raid opponent and what follows it, as a small state machine driven by the
 * CurrentState setter. Show stores the attack data, hands itself to the screen, which subscribes
 * to OnStateChange, and enters SearchingOpponent, whose setter launches the find request. A
 * successful find stores the defender and its raw arc and moves to OpponentFound. A failure moves
 * to NoOpponentFound, which offers a retry or a return to the hub. Starting the raid sends an
 * attack-start request and routes to the next window according to the raid phase in the player
 * state.
 */
using System;
using System.Collections;

using MM.Online;
using MM.Online.Models;
using MelriLor.Core;

using UnityEngine;

/// <summary>
/// Carries the faction chosen for the raid into Show.
/// </summary>
public class AllianceAttackData
{
	public FactionType FactionType;
}
	
public class AllianceFindRaidPopup : WindowScene, IShowable< AllianceAttackData>
{	
	public AllianceFindRaidScreen		Screen;
	
	public Action<State> OnStateChange;

    /// <summary>
    /// Faction of the latest search, read by the quit confirmation to name and price the key.
    /// </summary>
    private FactionType m_findFactionType = FactionType.Blue;
	
	private State m_state;

	private ServerAlliance m_defender = null;
	
	private AllianceAttackData m_data	= null;
	/// <summary>
	/// Set from the find request's RawArc, cast to int.
	/// </summary>
	private int m_opponentRawArc		=  0;
	
	private ServiceRequest m_failedRequest = null;
	
	[HeaderAttribute("UI")]
    [SerializeField] private UberButton m_confirmButton = null;
	
	public AllianceAttackData AttackData { get{ return m_data;}}
	public ServerAlliance Opponent { get{ return m_defender;}}
	
	public int OpponentRawArc 
	{ 
		get
		{ 
			return m_opponentRawArc;
		}
	}

	public State CurrentState
	{
		get { return m_state; }
		// Assigning even the same state runs its action again, so setting SearchingOpponent twice
		// sends a second find request.
		set
		{
			m_state = value;
			
			switch( m_state)
			{
			case State.SearchingOpponent:
				StartCoroutine(FindBattleRequest(m_data.FactionType));
				break;
				
			case State.OpponentFound:
				break;
				
			case State.NoOpponentFound:
				StartCoroutine(NoOpponentFoundPopup());
				break;
			}
			
			// Listeners are told after the case above has started its coroutine, so they see the
			// new state before any request finishes.
			if( OnStateChange != null)
			{
				OnStateChange( m_state);
			}
		}
	}
	
	private IEnumerator NoOpponentFoundPopup()
	{
		ErrorContext context = new ErrorContext( 	Singleton<Localization>.Instance.Translate ( "OPPONENT_UNAVAILABLE_BODY"),
													"RETRY",
													"CANCEL", 
													ButtonType.CTP, 
													ButtonType.Normal, 
													"NO_ALLIANCE_FOUND_TITLE");
		
		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait( context);
		
        // Yes restarts the search and No returns to the hub; any other result leaves the popup as
        // it is.
        if (context.Result == ErrorContext.Response.Yes)
        {
            CurrentState = State.SearchingOpponent;
        }
        else if ( context.Result == ErrorContext.Response.No)
        {
            Trigger("AllianceHub");
        }
	}
	
	public void Show( AllianceAttackData data)
	{
		m_data = data;
		
		// The screen subscribes here, before the state is set below, so it receives the first
		// SearchingOpponent notification.
		Screen.Show( this);
		
		CurrentState = State.SearchingOpponent;
	}	
	
	public void OnStartRaidPressed()
	{
	    // Relies on m_defender having been set by a successful search.
	    StartCoroutine(RaidAttackStart(m_defender.Id));
	}	
		
	public void OnQuitRaidFindPressed()
	{
		StartCoroutine(ConfirmCancelRaidPopup());
	}
	
	private IEnumerator FindBattleRequest(FactionType factionType)
	{
        // Remembered for GetCost and GetKeyColor in the quit confirmation.
        m_findFactionType = factionType;		
		FindAllianceBattle request = new FindAllianceBattle(factionType);
		
		yield return request;
		
		if(request.IsSuccessful)
		{
			m_defender = request.DefenderAlliance;
			m_opponentRawArc = (int)request.RawArc;
			CurrentState = State.OpponentFound;
		}
		else
		{
			m_failedRequest = request;
			CurrentState = State.NoOpponentFound;
		}
	}

	private IEnumerator ConfirmCancelRaidPopup()
	{
	    var faction = m_findFactionType;
	    
		// The message names the key colour and the cost for the remembered faction.
		var context = new ErrorContext( Singleton<Localization>.Instance.TranslateWithParameter("LOSE_KEY_MSG", GetKeyColor(faction), GetCost(faction)),
		                                        "RESUME",
	                                            "QUIT_RAID", 
												ButtonType.CTP, 
												ButtonType.Normal, 
		                                        "ARE_YOU_SURE");
		
		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait( context);
		
		// QUIT_RAID (No) leaves for the hub; RESUME (Yes) restarts the search only when no
		// opponent was found, otherwise the popup just closes and the state stays.
		if( context.Result == ErrorContext.Response.No)
		{
			Trigger( "AllianceHub");
		}
		else if(context.Result == ErrorContext.Response.Yes && 
		        this.CurrentState == State.NoOpponentFound)
		{
			this.CurrentState = State.SearchingOpponent;
		}
	}
	
    private long GetCost(FactionType faction)
    {
        // -1 remains for any faction not listed below.
        long cost = -1;

        switch (faction)
        {
            case FactionType.Red: cost = PlayerState.Instance.Alliance.AllianceInitiateCosts.RedKeyCost.Value; break;
            case FactionType.Blue: cost = PlayerState.Instance.Alliance.AllianceInitiateCosts.BlueKeyCost.Value; break;
            case FactionType.Green: cost = PlayerState.Instance.Alliance.AllianceInitiateCosts.GreenKeyCost.Value; break;
            case FactionType.Light: cost = PlayerState.Instance.Alliance.AllianceInitiateCosts.YellowKeyCost.Value; break;
            case FactionType.Dark: cost = PlayerState.Instance.Alliance.AllianceInitiateCosts.PrupleKeyCost.Value; break;
        }
        
        // Outside NoOpponentFound the key cost is scaled by RaidFindReductionPercent and rounded
        // up, e.g. a cost of 10 with 0.25 gives ceil(2.5) = 3.
        if (this.CurrentState != State.NoOpponentFound)
        {            
            cost = (long)Mathf.Ceil(cost * PlayerState.Instance.Alliance.RaidCosts.RaidFindReductionPercent);
        }
        
        return cost;
    }
    
    private string GetKeyColor(FactionType factionType)
    {
        switch (factionType)
        {
            case FactionType.Red: return "key_red";
            case FactionType.Blue: return "key_blue";
            case FactionType.Green: return "key_green";
            // Light maps to the yellow key and Dark to the purple one, matching the cost fields in
            // GetCost.
            case FactionType.Light: return "key_yellow";
            case FactionType.Dark: return "key_purple";
        }
        
        // Unlisted factions fall back to the red key.
        return "key_red";
    }	
	
	private IEnumerator RaidAttackStart(long defenderId)
	{
	    SceneSingleton<RequestBlockerScreen>.Instance.Show();
	    
		// The button shows loading until the request returns, then goes back to Normal whatever
		// the outcome.
		this.m_confirmButton.ButtonState = ButtonType.Loading;
		
		RaidAttackStart request = new RaidAttackStart(defenderId);
		yield return request;
		
		this.m_confirmButton.ButtonState = ButtonType.Normal;
		
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();
		
		if (request.IsSuccessful)
		{
		    // Counted on every successful start, before any routing.
		    Achievements.ParticipateInARaid();

		    // A report with zero enemies skips battle setup and goes straight to results; yield
		    // break stops the phase routing below.
		    if( request.Report != null && request.Report.TotalEnemies == 0)
            {
                BattleResults.Instance.RaidReport = request.Report;
			    WindowFlow.Trigger( "AllianceRaidResults");
                yield break;
            }
		    
            // The next window depends on the phase; a phase not listed here leaves the popup open.
            switch (PlayerState.Instance.Alliance.RaidUserAttackContext.Phase)
            {
                case RaidBattlePhase.Start:
					Trigger( "AllianceHub");
                    break;
                    
                case RaidBattlePhase.PickTeam:
					Trigger( "AllianceTeamSelect");
                    break;
                    
                case RaidBattlePhase.PickOpponent:
					Trigger( "AllianceOpponentSelect");	
                    break;
			}
		}
	}
	
	public enum State
	{
		SearchingOpponent,
		OpponentFound,
		NoOpponentFound
	}	
}
