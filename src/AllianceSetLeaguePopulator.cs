/*
 * Builds a paged, selectable list of alliance leagues and tracks which one the player has picked.
 * Init stores the league definitions, resets to page one and counts the pages, refreshes the
 * arrows and page label, then Populate rebuilds the entries for the current page. PageLeft and
 * PageRight repeat that refresh and rebuild. Entries report toggles back through EntryToggled and
 * EntryUnToggled, which keep m_selectedLeague pointing at one chosen entry and switch the previous
 * one off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using Alliance = MM.Online.Alliance;

public class AllianceSetLeaguePopulator : MonoBehaviour
{
    public int MaxLeaguesPerPage = 5;

    [SerializeField] private AllianceSetLeagueEntry m_entryTemplate;
    [SerializeField] private Transform m_leagueContainer;
    [SerializeField] private GameObject m_pageLeft;
    [SerializeField] private GameObject m_pageRight;
    [SerializeField] private Text m_pageText;

    private List<Definitions.AllianceLeagueDefinition> m_leagues;
    private List<AllianceSetLeagueEntry> m_entries;

    private int m_maxMonstersPerPage;
    private int m_numberOfPages;
    private int m_currentPage;
    private AllianceSetLeagueEntry m_selectedLeague;

    /// <summary>
    /// Reads the league number from the selected entry, which is either the last toggled entry or
    /// the player's current league as found by Populate.
    /// </summary>
    public int SelectedLeague { get { return m_selectedLeague.League; } }

    /// <summary>
    /// Order matters: DetermineMaxPages sets m_currentPage and m_numberOfPages, which
    /// UpdatePagingUI displays and Populate uses to pick the page's slice.
    /// </summary>
    public void Init(List<Definitions.AllianceLeagueDefinition> leagues)
    {
        m_leagues = leagues;
        DetermineMaxPages();
        UpdatePagingUI();
        Populate();
    }

    private void Populate()
    {
        // Destroys the previous page's entries first. m_selectedLeague is not cleared here, so a
        // selection made on another page is kept unless this page contains the active league.
        ClearLeagues();

        Alliance currentAlliance = PlayerState.Instance.Alliance.Alliance;
        int currentLeague = (int)currentAlliance.League;
        int unlockedLeague = currentAlliance.LevelUnlocks.LeagueUnlocked;

        // An out-of-range current league is only logged, and building the page carries on.
        if (currentLeague < 0 || currentLeague >= m_leagues.Count)
        {
            Log.Error("Unknown League index '" + currentLeague + "'");
        }

        // Pages are 1-based. With 5 per page, page 2 gives startLeague 5, covering list indices 5
        // to 9.
        int startLeague = (m_currentPage - 1) * MaxLeaguesPerPage;

        int maxLeagues = MaxLeaguesPerPage;
        for(int i = 0; i < maxLeagues; i++)
        {
            int leagueIndex = startLeague + i;
            // League numbers are one more than the list index, so index 5 is league 6.
            int league = leagueIndex + 1;

            // The last page may be short: with 12 leagues, page 3 stops after indices 10 and 11.
            if (leagueIndex >= m_leagues.Count)
                break;            

            bool leagueIsActive = league == currentLeague;
            bool leagueLocked = league > unlockedLeague;

            // Leagues above the unlocked one get no entry at all. A page can therefore show fewer
            // than MaxLeaguesPerPage entries, and the locked flag passed below is always false.
            if (leagueLocked)
                continue;

            AllianceSetLeagueEntry leagueEntry = Instantiate(m_entryTemplate);
            leagueEntry.Populate(m_leagues[leagueIndex], league, leagueIsActive, leagueLocked, m_leagueContainer);
            leagueEntry.OnEntryToggled += EntryToggled;
            leagueEntry.OnEntryUnToggled += EntryUnToggled;
            m_entries.Add(leagueEntry);

            if (leagueIsActive)
            {
                m_selectedLeague = leagueEntry;
            }
        }
    }

    private void ClearLeagues()
    {       
        // The list is created on the first call. Later calls destroy each entry's GameObject
        // before emptying it.
        if(m_entries == null)
        {
            m_entries = new List<AllianceSetLeagueEntry>();
        }
        else
        {
            for (int i = 0; i < m_entries.Count; i++)
            {
                GameObject.Destroy(m_entries[i].gameObject);
            }

            m_entries.Clear();
        }      
    }

    public void DetermineMaxPages()
    {
        m_currentPage = 1; // always start on the first page

        // Example: 12 leagues at 5 per page gives 2.4, rounded up to 3 pages. A null list, or 5 or
        // fewer leagues, gives 1.
        if (m_leagues != null && m_leagues.Count > MaxLeaguesPerPage)
        {
            float maxPages = m_leagues.Count / (float)MaxLeaguesPerPage;
            m_numberOfPages = Mathf.CeilToInt(maxPages);
        }
        else
        {
            m_numberOfPages = 1;
        }
    }

    public void PageLeft()
    {
        // Ignored on the first page or when there is only one page, so the page never drops below
        // 1.
        if(m_numberOfPages > 1 && m_currentPage > 1)
        {
            m_currentPage = Mathf.Max(1, m_currentPage - 1);
            UpdatePagingUI();
            Populate();
        }
    }

    public void PageRight()
    {
        // Ignored on the last page or when there is only one page, so the page never passes
        // m_numberOfPages.
        if (m_numberOfPages > 1 && m_currentPage < m_numberOfPages)
        {
            m_currentPage = Mathf.Min(m_numberOfPages, m_currentPage + 1);
            UpdatePagingUI();
            Populate();
        }
    }

    private void UpdatePagingUI()
    {
        m_pageText.text = string.Format("{0} / {1}", m_currentPage, m_numberOfPages);

        // Each arrow is shown only when a page exists in its direction. With one page, the arrows
        // and the label are all hidden.
        if (m_numberOfPages > 1)
        {
            m_pageLeft.SetActive(m_currentPage > 1);
            m_pageRight.SetActive(m_currentPage < m_numberOfPages);
            m_pageText.gameObject.SetActive(true);
        }
        else
        {
            m_pageLeft.SetActive(false);
            m_pageRight.SetActive(false);
            m_pageText.gameObject.SetActive(false);
        }
    }

    public void EntryUnToggled(AllianceSetLeagueEntry entry)
    {
        // Only the current selection reacts: its ToggleButton is invoked again rather than leaving
        // it switched off. Untoggling any other entry changes nothing here.
        if (m_selectedLeague == entry)
        {
            m_selectedLeague.ToggleButton.Invoke();            
        }
    }

    public void EntryToggled(AllianceSetLeagueEntry entry)
    {
        // The new entry becomes the selection before the previous one is switched off. If that
        // switch-off raises OnEntryUnToggled, EntryUnToggled no longer sees the previous entry as
        // selected and does not toggle it back.
        AllianceSetLeagueEntry previousEntry = m_selectedLeague;

        m_selectedLeague = entry;
        
        // With nothing selected before there is no previous entry to switch off.
        if (previousEntry != entry && previousEntry != null)
        {
            previousEntry.ToggleButton.Invoke();                    
        }        
    }
}
