/*
 * Drives the pair of toggles that switch the map between campaign and alliance modes. The mode
 * lives in static fields, so it outlives this window, and any new instance reads it in OnEnable to
 * decide which toggle is interactive. The alliance toggle stays locked until the player's master
 * level reaches the required level. Choosing alliance requests the user's alliance and opens the
 * hub or the join screen. Choosing campaign sets a one-shot exit flag read by CheckExitFlag and
 * triggers Map, while map event entry and exit hide and re-show the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;

public class CampaignAllianceButtons : Window
{
    /// <summary>
    /// Shared by every instance. Set on an alliance click, and cleared on a campaign click or a
    /// failed alliance request.
    /// </summary>
    private static bool AllianceModeActivated = false;
    private static bool AllianceExitted;

    /// <summary>
    /// True while an instance is enabled.
    /// </summary>
    public static bool WindowEnabled;

    [SerializeField] private Toggle m_CampaignButton;
    [SerializeField] private GameObject m_CampaignFocused;
    [SerializeField] private GameObject m_CampaignInteractive;

    [SerializeField] private Toggle m_AllianceButton;
    [SerializeField] private GameObject m_AllianceFocused;
    [SerializeField] private GameObject m_AllianceInteractive;
    [SerializeField] private GameObject m_AllianceLocked;
    [SerializeField] private Text m_AllianceLockText;

    [Header("NUF")]
    [SerializeField]
    private TutorialStep m_openSyndicate;

    /// <summary>
    /// Read-and-clear: returns true once after each campaign click, then false until the next one.
    /// </summary>
    public static bool CheckExitFlag()
    {
        if (AllianceExitted)
        {
            AllianceExitted = false;
            return true;
        }
        return false;
    }

    protected void OnEnable()
    {
        WindowEnabled = true;
        int requiredLevel = PlayerState.Instance.Alliance.MasterLevelRequired;
        PlayerState playerState = PlayerState.Instance;
        // Example: with 10 required, level 9 shows the lock with "10", and level 10 unlocks the
        // button.
        bool unlocked = playerState.Levelling.MasterLevel >= requiredLevel;

        if (!unlocked)
        {
            m_AllianceButton.interactable = false;
            m_AllianceInteractive.SetActive(false);
            m_AllianceFocused.SetActive(false);
            m_AllianceLocked.SetActive(true);
            m_AllianceLockText.text = string.Format("{0}", requiredLevel);
        }
        else
        {
            m_AllianceButton.interactable = !AllianceModeActivated;
            m_AllianceInteractive.SetActive(!AllianceModeActivated);
            m_AllianceFocused.SetActive(AllianceModeActivated);
            m_AllianceLocked.SetActive(false);

            // The open-alliance tutorial runs only at exactly the required level. A player already
            // logged into an alliance has it marked done instead.
            if (playerState.Levelling.MasterLevel == requiredLevel)
            {
                if (playerState.Alliance.IsLoggedIn)
                    m_openSyndicate.ExecutedOnce = true;
                else
                    TutorialManager.ExecuteStepOnce(m_openSyndicate, null);
            }
        }

        // The two toggles mirror each other: the active mode's button is focused and not
        // clickable, and the other is interactive.
        m_CampaignButton.interactable = AllianceModeActivated;
        m_CampaignFocused.SetActive(!AllianceModeActivated);
        m_CampaignInteractive.SetActive(AllianceModeActivated);   

        // Handlers are removed before being added, so repeated enables keep a single subscription.
        EventsService.Instance.EventEntered -= OnMapEventEntered;
        EventsService.Instance.EventExited -= OnMapEventExited;
        EventsService.Instance.EventEntered += OnMapEventEntered;
        EventsService.Instance.EventExited += OnMapEventExited;

        // Enabling while already on an event map hides the window straight away, as entering an
        // event does.
        if (PlayerState.Instance.IsInEventMap)
        {
            this.HideWindow();
        }
    }

    private void OnDisable()
    {
        WindowEnabled = false;
    }

    /// <summary>
    /// This hides the base OnDestroy, so it calls that method explicitly before removing the event
    /// handlers.
    /// </summary>
    protected new void OnDestroy()
    {
        base.OnDestroy();
        EventsService.Instance.EventEntered -= OnMapEventEntered;
        EventsService.Instance.EventExited -= OnMapEventExited;
    }

    private void OnMapEventEntered(MapEvent mapEvent)
    {
        this.HideWindow();
    }

    private void OnMapEventExited(MapEvent mapEvent)
    {
        this.ShowWindow(Name);
    }

    public void OnAllianceClicked(bool state)
    {
        // Clicks are ignored while already in alliance mode, and only a toggle turning on starts
        // the request.
        if (AllianceModeActivated)
            return;

        if (SceneSingleton<TutorialView>.Instance.Viewing)
        {
            SceneSingleton<TutorialView>.Instance.Finish();
            m_openSyndicate.ExecutedOnce = true;
        }

        if (state == true)
        {
            StartCoroutine(RequestUserAlliance());

            // Set before the request finishes; a failed request other than "not in alliance"
            // turns alliance mode off again.
            AllianceModeActivated = true;      
        }
    }

    public void OnCampaignClicked(bool state)
    {
        if (!AllianceModeActivated)
            return;

        if (state == true)
        {   
            // Sets the exit flag consumed by CheckExitFlag, leaves alliance mode and shows loading
            // before switching to the map.
            AllianceExitted = true;
            AllianceModeActivated = false;

            SceneSingleton<BootLoader>.Instance.Loading(false);
            this.WindowFlow.Trigger("Map");
        }
    }

    IEnumerator RequestUserAlliance()
    {
        // Loading is shown here, and only the failure branch below ends it with Loaded.
        SceneSingleton<BootLoader>.Instance.Loading(false);      

        GetUserAllianceRequest request = AllianceRequest.GetUserAlliance(false);
        yield return request;

        // Success opens the hub, and a server error saying the user has no alliance opens the join
        // screen. Any other failure leaves alliance mode, so the alliance toggle reacts to clicks
        // again.
        if(request.IsSuccessful == true)
        {
            this.WindowFlow.Trigger("AllianceHub");
        }
        else if(request.Status.MMServerError == MM.Online.Error.UserNotInAlliance)
        {
            this.WindowFlow.Trigger("AllianceJoin");
        }
        else
        {
            AllianceModeActivated = false;
            SceneSingleton<BootLoader>.Instance.Loaded();
        }
    }
}
