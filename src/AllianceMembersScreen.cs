/*
 * Shows the player's alliance members a page at a time and runs the leave, promote, demote and
 * kick actions, most of them behind confirmation popups. Paging comes from PagingPopulator:
 * PopulateContent draws entries FirstItemIndex to LastItemIndex of m_allianceMembers, and page
 * changes redraw through the handler added in Awake. On enable, the Populate coroutine requests
 * the members, copies and sorts them from player state, sets TotalItems and page 1, and redraws.
 * Each entry receives this screen and the player's own member record. Successful promote, demote
 * and kick requests redraw from the local list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Models;
using MM.Online.Requests;
using MelriLor;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

/// <summary>
/// Alliance member list component.
/// </summary>
public class AllianceMembersScreen : PagingPopulator 
{
	ScreenManager	m_screenManager;
	[Header("UI")]
	[SerializeField] private AllianceMemberEntry m_allianceMemberTemplate;
	[SerializeField] private GameObject m_contentNode;
	[SerializeField] private Text m_numberPlayersText;
	/// <summary>
	/// The viewing player's own record, passed to each entry. It keeps its previous value when
	/// there is no current user.
	/// </summary>
	private AllianceMember m_playerAllianceMember;

	[SerializeField] private int m_numberItemsPerPage = 6;
	private List<AllianceMember> m_allianceMembers = new List<AllianceMember>();

	private void OnEnable() 
	{
		base.OnEnable();
		// The member count stays hidden until a redraw finds an alliance in player state.
		m_numberPlayersText.gameObject.SetActive(false);
		MaxItemsOnScreen = m_numberItemsPerPage;

		m_screenManager = GetComponent<ScreenManager>();

		StartCoroutine(Populate());
		PopulateContent(false);

		Refresh();
	}

	private void OnDisable() 
	{
		base.OnDisable();
	}

	private void Awake()
	{
		PageChanged += () => { PopulateContent(true); };
	}

	/// <summary>
	/// Fetch Alliance member list.
	/// </summary>
	System.Collections.IEnumerator Populate()
	{
		GameObject spinner = PopupManager.CreateLoadingSpinner(transform);
		GetMembers request = AllianceRequest.GetMembers();
		yield return request;
		Destroy(spinner);

		PlayerState playerState = Singleton<PlayerState>.Instance;
		// Members are read from player state, not from the request. They are copied so that
		// sorting here and removals after a kick leave the player state list unchanged.
		m_allianceMembers = new List<AllianceMember>(playerState.Alliance.AllianceMembers);
		m_allianceMembers.Sort(AllianceMemberSorting.s_SortMembers);

		// Paging is reset to page 1 for the new count before drawing.
		TotalItems = m_allianceMembers.Count;
		CurrentPage = 1;
		Refresh();

		PopulateContent(true);
	}

	/// <summary>
	/// Populate the screen with player alliance member data.
	/// </summary>
	private void PopulateContent(bool clear = true)
	{
		if (clear)
		{
			ClearList();
		}

		PlayerState playerState = Singleton<PlayerState>.Instance;
		var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
		long playerId = 0;
		if (userService.CurrentUser != null) 
		{
			playerId = userService.CurrentUser.FenbeLioID;
			m_playerAllianceMember = playerState.Alliance.GetMemberWithID(playerId);
		}

		// With no members, the count text gets 0 and 0 and nothing is drawn; the text is not made
		// visible here.
		if (m_allianceMembers == null || m_allianceMembers.Count == 0)
		{
			m_numberPlayersText.UpdateParameters(0, 0);
			return;
		}

		// A kick removes the member from the list and lowers TotalItems before this redraw.
		for (int i = FirstItemIndex; i < LastItemIndex; ++i)
		{
			var currentMember = m_allianceMembers[i];

			AllianceMemberEntry listItem = Instantiate(m_allianceMemberTemplate);
			listItem.transform.SetParent(m_contentNode.transform, false);
			listItem.Populate(this, currentMember, m_playerAllianceMember);
		}

		// The count shows the alliance's MemberCount and MemberCap, which can differ from the
		// number of entries in the local list.
		if (playerState.Alliance.Alliance != null)
		{
			m_numberPlayersText.gameObject.SetActive(true);
			m_numberPlayersText.UpdateParameters(playerState.Alliance.Alliance.MemberCount, playerState.Alliance.Alliance.MemberCap);
		}
	}

	/// <summary>
	/// Destroy old members.
	/// </summary>
	private void ClearList()
	{
		foreach (Transform child in m_contentNode.GetComponentInChildren<Transform>())
		{
			if (child != transform)
			{
				DestroyObject(child.gameObject);
			}
		}
	}

	/// <summary>
	/// Attempt to leave the current alliance
	/// </summary>
	public void QuitAlliance(UberButton button)
	{
		StartCoroutine(QuitAllianceRequest(button));
	}

	System.Collections.IEnumerator QuitAllianceRequest(UberButton button)
	{
		ErrorContext messageContext = new ErrorContext(
			Singleton<Localization>.Instance.Translate("LEAVE_MSG"), 
			"LEAVE_BUTTON", 
			"CANCEL", 
			ButtonType.Normal,
			ButtonType.Normal,
			"LEAVE_TITLE");

		yield return ErrorPopup.Instance.ShowAndWait(messageContext);

		// Only an accepted popup sends the leave request. On success the window flow moves to
		// "AllianceJoin"; on failure the screen stays as it was.
		switch (messageContext.Result)
		{
		case ErrorContext.OptionResult.Accept:

			RequestBlockerScreen.Instance.Show();
			button.ButtonState = ButtonType.Loading;

			LeaveAllianceRequest request = AllianceRequest.LeaveAlliance();
			yield return request;

			button.ButtonState = ButtonType.Normal;
			RequestBlockerScreen.Instance.Hide();

			if (request.IsSuccessful)
			{
				Singleton<WindowFlow>.Instance.Trigger("AllianceJoin");
			}
			break;

		case ErrorContext.OptionResult.Reject:
			//Do nothing
			break;
		}
		yield break;
	}

	/// <summary>
	/// Promote a member in the alliance.
	/// </summary>
	public void Promote(AllianceMember member, UberButton button)
	{
		StartCoroutine(ConfirmPromoteMember(member, button));
	}

	System.Collections.IEnumerator ConfirmPromoteMember(AllianceMember member, UberButton button)
	{
		// A Member is offered Officer, and any other role is offered SecondInCommand. For example,
		// promoting an Officer names SecondInCommand in the message.
		var newRole = member.GetRoleType() == AllianceMember.RoleType.Member ? AllianceMember.RoleType.Officer.ToString() : AllianceMember.RoleType.SecondInCommand.ToString();
		string deletionMessage = Singleton<Localization>.Instance.TranslateWithParameter("PROMOTE_TO", member.Alias, newRole);
		ErrorContext questionMessage = new ErrorContext(deletionMessage, "YES", "NO", ButtonType.Normal, ButtonType.Normal, "ARE_YOU_SURE");

		yield return ErrorPopup.Instance.ShowAndWait(questionMessage);

		switch (questionMessage.Result)
		{
		case ErrorContext.OptionResult.Accept:
			StartCoroutine(PromoteMemberRequest(member, button));
			break;
		case ErrorContext.OptionResult.Reject:
			//Do nothing
			break;
		}
	}

	System.Collections.IEnumerator PromoteMemberRequest(AllianceMember member, UberButton button)
	{
		RequestBlockerScreen.Instance.Show();
		button.ButtonState = ButtonType.Loading;

		PromoteMember request = AllianceRequest.PromoteMember(member.UserId);
		yield return request;

		button.ButtonState = ButtonType.Normal;
		RequestBlockerScreen.Instance.Hide();

		// The redraw reuses the local list without fetching the members again.
		if (request.IsSuccessful)
		{
			PopulateContent();
		}
	}

	/// <summary>
	/// Demote a member in the alliance.
	/// </summary>
	public void Demote(AllianceMember member, UberButton button)
	{
		// Unlike promotion, demotion is sent without a confirmation popup.
		StartCoroutine(DemoteMemberRequest(member, button));
	}

	System.Collections.IEnumerator DemoteMemberRequest(AllianceMember member, UberButton button)
	{
		RequestBlockerScreen.Instance.Show();
		button.ButtonState = ButtonType.Loading;

		DemoteMember request = AllianceRequest.DemoteMember(member.UserId);
		yield return request;

		button.ButtonState = ButtonType.Normal;
		RequestBlockerScreen.Instance.Hide();

		if (request.IsSuccessful)
		{
			PopulateContent();
		}
	}

	/// <summary>
	/// Kick the selected member.
	/// </summary>
	public void OnKick(AllianceMember member, UberButton button)
	{
		StartCoroutine(KickMemberRequest(member, button));
	}

	System.Collections.IEnumerator KickMemberRequest(AllianceMember member, UberButton button)
	{
		string deletionMessage = Singleton<Localization>.Instance.Translate("POPUP_REMOVE_MEMBER");
		ErrorContext questionMessage = new ErrorContext(deletionMessage, "REMOVE_MEMBER", "CANCEL", ButtonType.Normal, ButtonType.Normal, "ARE_YOU_SURE");

		yield return ErrorPopup.Instance.ShowAndWait(questionMessage);

		switch (questionMessage.Result)
		{
		case ErrorContext.OptionResult.Accept:

			RequestBlockerScreen.Instance.Show();
			button.ButtonState = ButtonType.Loading;

			KickMember request = AllianceRequest.KickMember(member.UserId);
			yield return request;

			button.ButtonState = ButtonType.Normal;
			RequestBlockerScreen.Instance.Hide();

			if (request.IsSuccessful)
			{
				// The kicked member is removed locally and TotalItems is updated before the page
				// is checked.
				m_allianceMembers.RemoveAll(m => m.UserId == member.UserId);
				TotalItems = m_allianceMembers.Count;
				// Steps back one page when the current page would now start past the end, and
				// never goes below page 1. For example, with six per page, if page 2 starts at
				// index 6 and the count drops from 7 to 6, the view moves to page 1.
				if (CurrentPage > 1 && FirstItemIndex >= TotalItems)
					CurrentPage--;
				Refresh();
				PopulateContent();
				// Chat is told of the kick only after the server accepted it.
				Singleton<ChatManager>.Instance.Kick(member.UserId);
			}
			break;

		case ErrorContext.OptionResult.Reject:
			break;
		}
		yield break;
	}
}
