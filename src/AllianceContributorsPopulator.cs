/*
 * Builds a paged list of contributors from the player's alliance XP leaderboard by spawning one
 * entry prefab per shown contribution into fixed slot transforms. Enabling the component runs
 * Init, which reads the leaderboard's contributions, works out the page count and starting page,
 * refreshes the page label and arrows, then populates. Disabling destroys the spawned entries. The
 * first TopEntrySlots.Length contributions appear on every page, and the rest are split into pages
 * of EntrySlots.Length each. PageLeft and PageRight move m_currentPage, then redraw the label and
 * the entries in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using MM.Online;
using static MM.Online.Services;
using MelriLor.Core;
using UnityEngine.UI;

public class AllianceContributorsPopulator : MonoBehaviour 
{
	[SerializeField] private Transform[] TopEntrySlots;
	[SerializeField] private Transform[] EntrySlots;
	[SerializeField] private AllianceContributorEntry m_topContributorsEntryTemplate = null;
	[SerializeField] private AllianceContributorEntry m_contributorsEntryTemplate = null;

	[SerializeField] private GameObject m_pageLeftButton = null;
	[SerializeField] private GameObject m_pageRightButton = null;
	[SerializeField] private Text m_pagingText = null;

	/// <summary>
	/// Every entry instance spawned by Populate; ClearEntries destroys these GameObjects before
	/// each repopulation so pages never stack on top of each other.
	/// </summary>
	private List<AllianceContributorEntry> m_contributorEntries;

	private List<AllianceXPLeaderboard.Contribution> m_contributors;

	/// <summary>
	/// Total slots on one page, top plus regular, set in DetermineMaxPages.
	/// </summary>
	private int m_maxMonstersPerPage;
	private int m_numberOfPages;
	/// <summary>
	/// Page index counted from 1.
	/// </summary>
	private int m_currentPage;

	private void OnEnable()
	{
		Init ();
	}

	private void OnDisable()
	{
		ClearEntries ();
	}

	public void Init()
	{
		// Clearing first means re-enabling never leaves instances from an earlier Init behind.
		ClearEntries ();

		DetermineMaxPages ();
		UpdatePagingUI ();

		var leaderboard = Singleton<PlayerState>.Instance.Alliance.AllianceXPLeaderboard;

		m_contributors = leaderboard.Contributions;

		// Run again now that m_contributors holds the current list, which also resets the page to
		// 1 or to the current user's page.
		DetermineMaxPages ();
		UpdatePagingUI ();

		Populate ();
	}

	private void ClearEntries()
	{
		if (m_contributorEntries == null) 
		{
			m_contributorEntries = new List<AllianceContributorEntry> ();
		}
		else
		{
			for (int i = 0; i < m_contributorEntries.Count; i++) 
			{
				Destroy(m_contributorEntries[i].gameObject);
			}

			m_contributorEntries.Clear ();
		}
	}

	private void Populate()
	{
		ClearEntries ();

		// With fewer contributors than top slots, only that many top entries are filled.
		int topCount = Mathf.Min (TopEntrySlots.Length, m_contributors.Count);

		for (int i = 0; i < topCount; i++) 
		{
			var entry = Instantiate<AllianceContributorEntry> (m_topContributorsEntryTemplate);
			entry.Populate (m_contributors [i], TopEntrySlots [i]);

			m_contributorEntries.Add (entry);
		}

		// Index of the first regular entry on the current page; with 3 top and 7 regular slots,
		// page 1 starts at 3 and page 2 at (2-1)*(10-3)+3 = 10.
		int arcIndexOffset = (m_currentPage - 1) * (m_maxMonstersPerPage - 3) + 3;


		// Caps the page at EntrySlots.Length entries; with 25 contributors, page 4 starts at 24
		// and shows min(7, 1) = 1 entry, and a negative result runs no iterations.
		int pageCount = Mathf.Min (m_maxMonstersPerPage - TopEntrySlots.Length, m_contributors.Count - arcIndexOffset);

		for (int i = 0; i < pageCount; i++) 
		{
			int arcIndex = arcIndexOffset + i;

			var entry = Instantiate<AllianceContributorEntry> (m_contributorsEntryTemplate);
			// i is both the slot index and the offset into the page.
			entry.Populate (m_contributors [arcIndex], EntrySlots [i]);

			m_contributorEntries.Add (entry);
		}
	}

	public void DetermineMaxPages()
	{
		m_maxMonstersPerPage = TopEntrySlots.Length + EntrySlots.Length;
		m_currentPage = 1;

		// A missing list or one that fits on a single page gives exactly one page.
		if (m_contributors != null && m_contributors.Count > m_maxMonstersPerPage) 
		{
			// With 25 contributors, 3 top and 7 regular slots this gives 22 / 7, rounded up to 4 pages.
			float pages = (m_contributors.Count - TopEntrySlots.Length) / (float)(m_maxMonstersPerPage - TopEntrySlots.Length);

			m_numberOfPages = Mathf.CeilToInt (pages);
			// Linear scan for the current user's contribution; if it is not found, the page stays
			// at 1.
			for(int index = 0; index < m_contributors.Count; ++index)
			{
				var attempt = m_contributors [index];
				if (attempt.FenbelioID == UserService.CurrentUser.FenbeLioID) 
				{
					// Opens on the current user's page. The top entries show on every page, so
					// indices 0 to 9 give page 1 and index 10 gives page 2.
					int page = (index - TopEntrySlots.Length) / EntrySlots.Length + 1;
					m_currentPage = Mathf.Max (1, page);
					break;
				}
			}
		}
		else
		{
			m_numberOfPages = 1;
		}
	}

	public void PageLeft()
	{
		// Single-page lists ignore paging entirely.
		if (m_numberOfPages > 1) 
		{
			if (m_currentPage > 1) 
			{
				m_currentPage = Mathf.Max (1, m_currentPage - 1);

				UpdatePagingUI ();

				Populate ();
			}
		}
	}

	public void PageRight()
	{
		if (m_numberOfPages > 1) 
		{
			if (m_currentPage < m_numberOfPages) 
			{
				m_currentPage = Mathf.Min (m_numberOfPages, m_currentPage + 1);

				UpdatePagingUI ();

				Populate ();
			}
		}
	}

	private void UpdatePagingUI()
	{
		// Label reads "current / total", e.g. "2 / 4".
		m_pagingText.text = string.Format ("{0} / {1}", m_currentPage, m_numberOfPages);

		if (m_numberOfPages > 1) 
		{
			// Left arrow hides on page 1, right arrow on the last page.
			m_pageLeftButton.SetActive (m_currentPage > 1);
			m_pageRightButton.SetActive (m_currentPage < m_numberOfPages);
		}
		else
		{
			m_pageLeftButton.SetActive (false);
			m_pageRightButton.SetActive (false);
		}
	}
}
