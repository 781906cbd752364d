/*
 * Edits an alliance's announcement, join level cap and open-membership flag, keeping local copies
 * and saving them in one request on close. OnEnable loads the alliance's values and subscribes
 * RefreshDetails to AllianceInfoUpdated until OnDisable, so server updates overwrite the labels
 * and local copies while the screen is open. Each edit handler changes its copy, updates the UI
 * and sets m_dirty. OnCloseScreen leaves directly if nothing changed; otherwise it sends
 * SaveAllianceSettings behind a request blocker and leaves only when the request succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;

public class AllianceSettingsScreen : MonoBehaviour
{
    [SerializeField]
    private WindowScene m_window;
    [SerializeField]
    private Text m_announcementText;
    [SerializeField]
    private Text m_acceptMemberLevelCap;
    [SerializeField]
    private LocalizeText m_leagueButtonText;
    [SerializeField]
    private UberButton m_leagueButton;
    [SerializeField]
    private UberButton m_closeButton;
    [SerializeField]
    private Toggle m_acceptMembersToggle;
    [SerializeField]
    private CanvasGroup m_masterLevelCanvas;

    private int m_joinLevelCap;
    private bool m_acceptNewMembers;
    private string m_announcementString;
    /// <summary>
    /// Used only for the league button label; this screen never saves the league.
    /// </summary>
    private int m_league;
    private bool m_dirty;
    private int m_maxLevel;

    private void OnEnable()
    {
        // Cleared before loading, so only edits made during this visit trigger a save.
        m_dirty = false;
        RefreshDetails();
        PlayerState.Instance.Alliance.AllianceInfoUpdated += RefreshDetails;
    }

    private void RefreshDetails()
    {
        Alliance alliance = PlayerState.Instance.Alliance.Alliance;

        // Upper bound for ChangeMinLevel; the lower bound is 1.
        m_maxLevel = 60;
        m_joinLevelCap = alliance.MemberJoinLevelCap;
        m_acceptNewMembers = alliance.InviteOn;
        m_league = (int)alliance.League;
        m_announcementString = alliance.Description;

        m_announcementText.text = m_announcementString;
        m_acceptMemberLevelCap.text = m_joinLevelCap.ToString();
        m_acceptMembersToggle.isOn = m_acceptNewMembers;
        // The league number fills the localized button label's parameter, and OnLocalize redraws
        // the label with the new value.
        m_leagueButtonText.Parameters = new object[] { m_league };
        m_leagueButtonText.OnLocalize();
    }

    private void OnDisable()
    {
        PlayerState.Instance.Alliance.AllianceInfoUpdated -= RefreshDetails;
    }

    public void OnEditAnnouncementClick()
    {
        StartCoroutine(LaunchTextPopup());
    }

    IEnumerator LaunchTextPopup()
    {
        TextEntryDefinition definition = new TextEntryDefinition();
        definition.title = "ALLIANCE";
        // The popup opens with the text currently shown, including any unsaved edit, and accepts
        // up to 128 characters.
        definition.defaultText = m_announcementText.text;
        definition.type = TextEntryPopup.LayoutType.Big;
        definition.hasCancelButton = true;
        definition.characterLimit = 128;
        TextEntryPopup textPopup = SceneSingleton<WindowManager>.Instance.ShowPopup("TextEntry", definition) as TextEntryPopup;

        // Waits frame by frame until the popup closes. Text is applied only when the popup reports
        // a valid result, so a cancel leaves everything unchanged.
        yield return new WaitUntil(() => textPopup.Closed);

        if (textPopup.Valid == true)
        {
            SetAnnouncement(textPopup.GetText());
        }        
    }

    void SetAnnouncement(string announcementMessage)
    {
        m_announcementString = announcementMessage;
        m_announcementText.text = m_announcementString;
        m_dirty = true;
    }
    
    public void OnToggleAcceptMembers(bool accept)
    {        
        m_acceptNewMembers = accept;

        // When members are not accepted, the level cap group is faded to 10% opacity but stays in
        // place.
        m_masterLevelCanvas.alpha = accept ? 1f : 0.1f;
        m_dirty = true;
    }

    public void OnToggleLevelCapUp()
    {
        ChangeMinLevel(1);
    }

    public void OnToggleLevelCapDown()
    {
        ChangeMinLevel(-1);
    }

    private void ChangeMinLevel(int value)
    {        
        // Example: a cap of 60 plus 1 stays 60, and a cap of 1 minus 1 stays 1.
        m_joinLevelCap = Mathf.Clamp(m_joinLevelCap + value, 1, m_maxLevel);
        m_acceptMemberLevelCap.text = m_joinLevelCap.ToString();
        m_dirty = true;
    }

    public void OnCloseScreen()
    {
        if(m_dirty)
        {
            StartCoroutine(SaveSyndicateSettingsRequest());
        }
        else
        {
            Close();
        }
    }

    private void Close()
    {
        m_window.Trigger("AllianceHub");
    }

    IEnumerator SaveSyndicateSettingsRequest()
    {
        SceneSingleton<RequestBlockerScreen>.Instance.Show();
        m_closeButton.ShowLoading();

        SaveAllianceSettings request = AllianceRequest.SaveAllianceSettings(m_announcementString, m_joinLevelCap, m_acceptNewMembers);
        yield return request;

        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
        m_closeButton.HideLoading();


        // On failure, the blocker and loading state are removed but the screen stays open with
        // m_dirty still set, so closing again sends the save again.
        if (request.IsSuccessful == true)
        {
            Close();            
        }        
    }
}
