/*
 * Shows the player's alliance defence line-up: the player's own crew in a fixed entry, and the
 * other members split into pages over a fixed set of entry rows. RefreshAlliance rebuilds the
 * member list from the player state, sizes the pager and fills every row. After that, each page
 * change from the pager refills only the member rows and the edit-crew button.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllianceDefenseTeamScreen : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	[Header("UI")]
	private AllianceDefenseEntry m_playerEntry;

	/// <summary>
	/// One row for each member visible on a page; the length of this list also sets the pager's
	/// page size in RefreshAlliance.
	/// </summary>
	[SerializeField]
	private List<AllianceDefenseEntry> m_defenceEntries = new List<AllianceDefenseEntry>();

	[SerializeField]
	private UberButton					m_editCrewButton;

	[SerializeField]
	private PagingPopulator				m_pagingPopulator;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Properties

	private List<MM.Online.AllianceMember>	m_allianceMembers;

	/// <summary>
	/// Kept out of m_allianceMembers so the player shows only in m_playerEntry and never in a paged
	/// row.
	/// </summary>
	private MM.Online.AllianceMember			m_playerMember;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity lifecycle
	
	void OnEnable()
	{
		// Subscribing here and removing the handler in OnDisable means page changes repopulate
		// rows only while the screen is active, and a repeated enable never adds a second handler.
		m_pagingPopulator.PageChanged += PopulateAlliance;
	}

	void OnDisable()
	{
		m_pagingPopulator.PageChanged -= PopulateAlliance;
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Method

	public void RefreshAlliance()
	{
		// Must run before any page change, because PopulateAlliance indexes m_allianceMembers and
		// fails while it is still null.
		PlayerStateAlliance alliance = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance;

		m_allianceMembers = new List<MM.Online.AllianceMember>(alliance.AllianceMembers);
		// Sorting a copy leaves the alliance's own member list in its original order; removing the
		// player afterwards keeps the others in sorted order.
		m_allianceMembers.Sort(AllianceMemberSorting.s_SortMembers);

		m_playerMember = alliance.PlayerMember;
		m_allianceMembers.Remove(m_playerMember);

		// TotalItems leaves out the player, so with 12 members and 5 rows the pager covers 11
		// items across 3 pages.
		m_pagingPopulator.TotalItems = m_allianceMembers.Count;
		m_pagingPopulator.MaxItemsOnScreen = m_defenceEntries.Count;
		m_pagingPopulator.Refresh();

		PopulateContent();
	}

	private void PopulateContent()
	{		
		PopulatePlayerDefenders();
		PopulateAlliance();
	}

	private void PopulatePlayerDefenders()
	{
		m_playerEntry.Populate(m_playerMember, true);
	}

	private void PopulateAlliance()
	{
		int index = 0;

		// LastItemIndex is used as an exclusive end, so a page can hold at most
		// m_defenceEntries.Count members, which is the MaxItemsOnScreen value set in
		// RefreshAlliance.
		for (int i = m_pagingPopulator.FirstItemIndex; i < m_pagingPopulator.LastItemIndex; ++i)
		{
			MM.Online.AllianceMember member = m_allianceMembers[i];

			AllianceDefenseEntry entry = m_defenceEntries[index];
			entry.Populate(member, false);
			entry.gameObject.SetActive(true);

			index++;
		}

		// disable unused entries
		for (int i = index; i < m_defenceEntries.Count; ++i)
		{
			// Rows left over on a short last page are hidden, so members from an earlier page do
			// not stay on screen.
			AllianceDefenseEntry entry = m_defenceEntries[i];
			entry.gameObject.SetActive(false);
		}

		// The edit-crew button stays Normal only when the player's crew holds exactly three
		// monsters; any other count switches it to the CTA state.
		if (m_playerEntry.Monsters.Count == 3)
		{
			m_editCrewButton.ButtonState = ButtonType.Normal;
		}
		else
		{
			m_editCrewButton.ButtonState = ButtonType.CTA;
		}
	}

	#endregion
	///--------------------------------------------------------------------------------------------
}
