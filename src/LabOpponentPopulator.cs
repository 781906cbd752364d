/*
 * Paged list of raid opponents that builds a fresh entry for each opponent on the current page.
 * Awake fixes the page size at five, hooks Populate to page changes and starts loading the faction
 * banner. UpdateOpponents replaces the opponent list from the server data and jumps back to page
 * 1. Each entry calls back into this object to check spectate mode and to pass attack presses on
 * to Context.
 */
using System.Collections.Generic;
using MM.Online;
using MM.Online.Models;
using UnityEngine;

public class LabOpponentPopulator : PagingPopulator
{
	public List<GameObject> OpponentHolders;
	public RaidOpponentEntry OpponentEntryTemplate;
	public RaidOpponentSelectContext Context;

	[SerializeField]
	private GameObjectResourceLoader m_bannerLocator;
	private List<RaidOpponent> m_opponents = new List<RaidOpponent>();
	private List<RaidOpponentEntry> m_opponentEntries = new List<RaidOpponentEntry>();
	/// <summary>
	/// Used as MaxItemsOnScreen, so OpponentHolders needs at least this many holders.
	/// </summary>
	private int m_maxOpponentsPerPage = 5;

	private void Awake()
	{
		m_bannerLocator.OnRetained += UpdateFactionBanner;
		m_bannerLocator.Resource = GameManifest.Instance.GenericGraphicsManifest.HubFactionBanner;
		MaxItemsOnScreen = m_maxOpponentsPerPage;
		PageChanged += Populate;
	}

	private void UpdateFactionBanner(GameObject banner)
	{
		// The banner is coloured by the current raid battle's faction, looked up in the shared
		// faction-to-element table.
		FactionType factionTeam = PlayerState.Instance.Alliance.RaidBattleContext.FactionType;
		banner.GetComponent<ElementalColouring>().CurrentElement = AllianceHUBScreen.FactionMappings[(int)factionTeam];
	}

	// Populate opponents from server
	public void UpdateOpponents(List<RaidOpponent> opponents)
	{
		m_opponents = opponents;
		TotalItems = opponents.Count;
		// A new list always starts on the first page; Refresh must run before Populate so the
		// first and last item indexes match the new total.
		CurrentPage = 1;
		Refresh();
		Populate();
	}

	#region UI

	private void OnEnable()
	{
		// With no opponents given yet, the list is empty and Populate creates nothing.
		base.OnEnable();
		Refresh();
		Populate();
	}

	private void OnDisable()
	{
		base.OnDisable();
	}

	private void ClearEntries()
	{
		for (int i = 0; i < OpponentHolders.Count; ++i)
		{
			OpponentHolders[i].DestroyChildren();
		}
	}

	public bool IsSpectating()
	{
		return PlayerState.Instance.Alliance.RaidUserAttackContext.Phase == RaidBattlePhase.Spectate;
	}

	// Populate entries on the screen
	private void Populate()
	{
		// Every holder's children are destroyed first, so a page change swaps out the entries
		// instead of stacking them.
		ClearEntries();

		int startIndex = FirstItemIndex;
		int endIndex = LastItemIndex;

		int populateIndex = 0;

		for (int i = startIndex; i < endIndex; ++i)
		{
			RaidOpponent opponent = m_opponents[i];

			RaidOpponentEntry newOpponentEntry = Instantiate<RaidOpponentEntry>(OpponentEntryTemplate);
			newOpponentEntry.Populate(this, opponent);
			// Passing false keeps the template's local layout rather than its world position under
			// the holder.
			newOpponentEntry.transform.SetParent(OpponentHolders[populateIndex].transform, false);
			m_opponentEntries.Add(newOpponentEntry);
			populateIndex++;
		}
	}

	#endregion

	public void OnAttackPressed(RaidOpponentEntry opponent)
	{
		// Passes the chosen entry to the selection context.
		Context.Commit(opponent);
	}
}
