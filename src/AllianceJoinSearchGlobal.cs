using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MM.Online;
using MM.Online.Models;
using MM.Online.Requests;
using MelriLor.Core;

/// <summary>
/// Alliance Join Search UI component.
/// </summary>
public class AllianceJoinSearchGlobal : MonoBehaviour 
{
	ScreenManager m_screenManager;
	[Header("UI")]
	[SerializeField] private AllianceSearchEntry m_allianceResultTemplate;
	[SerializeField] private GameObject m_contentNode;
	[SerializeField] private InputField m_inputField;
	[SerializeField] private GameObject m_prevButton;
	[SerializeField] private GameObject m_nextButton;
	[SerializeField] private Text m_pageText;

	private int m_pageIndex;
	private int m_pageTotal;

	private string m_searchKeyword = String.Empty;
	[SerializeField] private int m_maxResults = 8;

	private List<Alliance> m_foundAlliances = new List<Alliance>();
	
	private void OnEnable() 
	{
		// Any entries left from before are destroyed before the stored results are shown again.
		ClearList();

		m_screenManager = GetComponent<ScreenManager>();

		// The listener is added on every enable and removed in OnDisable, so only one listener is
		// ever attached.
		m_inputField.onValueChanged.AddListener(OnTextEdited);

		// Populate with any previously found alliances.
		PopulateContent(m_foundAlliances);
	}

	private void OnDisable()
	{
		m_inputField.onValueChanged.RemoveListener(OnTextEdited);
	}

	/// <summary>
	/// Start send search request and capture the response
	/// </summary>
	System.Collections.IEnumerator SearchForAlliance()
	{
		JoinSearchRequest request = AllianceRequest.SearchAllianceByKeyword(m_searchKeyword);
		yield return request;

		if (request.IsSuccessful)
		{
			// A new search always goes back to the first page before the results are replaced.
			m_pageIndex = 0;
			m_foundAlliances.Clear();
			foreach (var serverAlliance in request.Alliances)
			{
				// Each server record is copied into a local Alliance, so the list does not point
				// at the request's objects.
				Alliance alliance = new Alliance();
				alliance.SyncFrom(serverAlliance);
				m_foundAlliances.Add(alliance);
			}

			PopulateContent(m_foundAlliances);
		}
		else
		{
			yield return ErrorPopup.Instance.ShowAndWait(request);
		}
	}
	
	/// <summary>
	/// Dump the current search content of the associated text input box.
	/// </summary>
	private void OnTextEdited(string value)
	{
		m_searchKeyword = value;
	}

	/// <summary>
	/// Populate Alliance search page.
	/// </summary>
	private void PopulateContent(List<Alliance> alliances)
	{
		ClearList();

		// Page count rounds up, so 17 results at 8 per page give 3 pages; an empty result gives 0
		// pages, and the label reads "1/0" but is hidden.
		m_pageTotal = Mathf.CeilToInt(m_foundAlliances.Count / (float)m_maxResults);
		int startIndex = m_pageIndex * m_maxResults;
		// The last page is clamped to the list size, so with 17 results page index 2 shows only
		// entry 16.
		int finalIndex = Math.Min(startIndex + m_maxResults, m_foundAlliances.Count);

		// The list to show always comes from m_foundAlliances; the alliances parameter is not
		// read.
		for (int i = startIndex; i < finalIndex; ++i)
		{
			Alliance currentSearch = m_foundAlliances[i];

			AllianceSearchEntry allianceObject = Instantiate(m_allianceResultTemplate);
			allianceObject.transform.SetParent(m_contentNode.transform, false);
			allianceObject.Populate(this, currentSearch);
		}

		m_pageText.text = string.Format("{0}/{1}", m_pageIndex + 1, m_pageTotal);
		m_pageText.gameObject.SetActive(m_pageTotal > 1);

		m_prevButton.SetActive(m_pageIndex > 0);
		// Next is hidden on the last page; with zero pages both buttons stay hidden.
		m_nextButton.SetActive(m_pageIndex < m_pageTotal - 1);
	}

	/// <summary>
	/// Enact a search for Alliances.
	/// </summary>
	public void SearchButtonPressed()
	{
		StartCoroutine(SearchForAlliance());
	}

	/// <summary>
	/// Send a join alliance request and update button states.
	/// </summary>
	public void ApplyRequestSend(AllianceSearchEntry entry)
	{
		StartCoroutine(JoinRequestHandle(entry));
		// The entry is marked as applied right away, before the server answers, and stays marked
		// even if the request fails.
		entry.SetApplied();
	}

	/// <summary>
	/// Send the join alliance request to the server.
	/// </summary>
	System.Collections.IEnumerator JoinRequestHandle(AllianceSearchEntry entry)
	{
		// Send network request
		JoinApply request = AllianceRequest.ApplyToJoin(entry.Alliance.Id);
		yield return request;

		if (request.IsSuccessful)
		{
			Singleton<WindowFlow>.Instance.Trigger("AllianceJoined");
		}
		else
		{
			yield return ErrorPopup.Instance.ShowAndWait(request);
		}
	}

	/// <summary>
	/// Search alliances callback.
	/// </summary>
	private void OnFindAllianceComplete(bool success, List<Alliance> alliances)
	{
		if (success)
		{
			PopulateContent(alliances);
		}
	}

	/// <summary>
	/// Click previous page button.
	/// </summary>
	public void UIPrev()
	{
		m_pageIndex--;

		PopulateContent(m_foundAlliances);
	}

	/// <summary>
	/// Click next page button.
	/// </summary>
	public void UINext()
	{
		m_pageIndex++;

		PopulateContent(m_foundAlliances);
	}

	/// <summary>
	/// Destroy all Alliance search entries.
	/// </summary>
	private void ClearList()
	{
		// GetComponentInChildren returns the content node's own Transform, and enumerating it
		// walks its direct children.
		foreach (Transform child in m_contentNode.GetComponentInChildren<Transform>())
		{
			// This compares against this component's transform, not the content node.
			if (child != transform)
			{
				DestroyObject(child.gameObject);
			}
		}
	}
}
