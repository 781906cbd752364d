/*
 * Shows the player's alliance standing and the top alliances for the current or the previous raid
 * event. Gaining focus plays the Enter animation and starts a coroutine that waits for an
 * AllianceLeaderboardRequest and then calls Refresh. Refresh fills the header from PlayerState and
 * rebuilds the row list under m_leaderboardEntryParent. Toggling flips m_windowMode and refreshes
 * from data already in PlayerState. No new request is made.
 */
using MelriLor.Core;
using MelriLor.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AllianceLeaderboardsScreen : WindowScene
{
    /// <summary>
    /// Chooses which event the header and the list show.
    /// </summary>
    private enum ResultsMode
    {
        CurrentEvent,
        LastEvent,
    }

    [Header("UI")]
    [SerializeField]
    private Text m_leagueText;

    [SerializeField]
    private Text m_nameText;

    [SerializeField]
    private Text m_levelText;

    [SerializeField]
    private Text m_rankText;

    [SerializeField]
    private SmartText m_rawArc;
    [SerializeField]
    private ElementalColouring m_banner;
    [SerializeField]
    private Image m_sigilNode;

    [SerializeField]
    private AllianceSearchSigilData m_sigilData;

    [SerializeField]
    private AllianceLeaderboardEntryLarge m_entryLargePrefab;
    [SerializeField]
    private AllianceLeaderboardEntrySmall m_entrySmallPrefab;

    [SerializeField]
    private Transform m_leaderboardEntryParent;

    [SerializeField]
    private GameObject m_thisWeekButton;
    [SerializeField]
    private GameObject m_lastWeekButton;
    [SerializeField]
    private GameObject m_stateToggleButton;

    [SerializeField]
    private TextTimer m_timer;

    /// <summary>
    /// Starts at CurrentEvent, which is the enum's default value.
    /// </summary>
    private ResultsMode m_windowMode;

    /// <summary>
    /// The first three rows use the large prefab and the rest use the small one, with at most six
    /// rows. A list of 10 gives 3 large and 3 small rows, and a list of 4 gives 3 large and 1
    /// small.
    /// </summary>
    private const int LARGE_RANK_MAX_ENTRIES = 3;
    private const int RANK_MAX_ENTRIES = 6;

    /// <summary>
    /// The header is filled first and the list second, both for the current mode. This runs after
    /// each fetch and after each toggle.
    /// </summary>
    private void Refresh()
    {
        PopulateUI();

        if(m_windowMode == ResultsMode.CurrentEvent)
        {
            // The rankings are read from PlayerState, which FetchStandings fills. Count is read
            // without a null check, so both lists must be non-null before the screen gains focus.
            PopulateLeaderboardList(Singleton<PlayerState>.Instance.Alliance.Leaderboards.CurrentRankings);
        }else
        {
            PopulateLeaderboardList(Singleton<PlayerState>.Instance.Alliance.Leaderboards.PreviousRankings);
        }
    }

    public override void OnFocusGained()
    {
        base.OnFocusGained();

        m_animator.SetTrigger("Enter");
        StartCoroutine(FetchStandings());
    }

    private System.Collections.IEnumerator FetchStandings()
    {
        // The request is yielded, so Refresh runs once it finishes, whether or not it succeeded.
        yield return new MM.Online.Requests.AllianceLeaderboardRequest();
        Refresh();
    }

    public void OnToggleResults()
    {
        // Only flips the mode and redraws. The data is not fetched again.
        m_windowMode = m_windowMode == ResultsMode.CurrentEvent ? ResultsMode.LastEvent : ResultsMode.CurrentEvent;
        Refresh();
    }

    public void OnBackPressed()
    {
        WindowFlow.Trigger("Back");
    }

    private void PopulateUI()
    {
        var alliance = Singleton<PlayerState>.Instance.Alliance;

        // The timer is updated even in LastEvent mode, but the next line hides it there.
        m_timer.UpdateTimeRemaining(alliance.RaidEventContext.EndTime);

        m_timer.gameObject.SetActive(m_windowMode == ResultsMode.CurrentEvent);


        // Each button switches to the other mode, so only the button for the mode not on screen is
        // active.
        m_thisWeekButton.SetActive(m_windowMode == ResultsMode.LastEvent);
        m_lastWeekButton.SetActive(m_windowMode == ResultsMode.CurrentEvent);

        // The toggle appears only when the previous event has at least one ranked alliance. A null
        // list counts as none.
        m_stateToggleButton.SetActive(alliance.Leaderboards.PreviousRankings != null && alliance.Leaderboards.PreviousRankings.Count > 0);

        if (m_windowMode == ResultsMode.CurrentEvent)
        {
            m_leagueText.UpdateParameters(alliance.RaidEventContext.CurrentLeague.ToString());

            m_nameText.text = Singleton<PlayerState>.Instance.Alliance.Alliance.Name;
            // AllianceRank is set by AllianceLeaderboardRequest when the response includes the
            // alliance's current entry.
            m_rankText.text = string.Format("#{0}", alliance.AllianceRank);
            m_levelText.text = Singleton<PlayerState>.Instance.Alliance.Alliance.Level.ToString();
            m_rawArc.text = string.Format("<img=arc_raw/> {0}", alliance.RaidEventContext.Material.ToString("N0"));
        }else
        {
            // When AlliancePrevious is null, every field falls back to an empty string. The rank
            // then shows as just "#" and the score as the image tag alone.
            m_leagueText.UpdateParameters(alliance.Leaderboards.AlliancePrevious != null ? alliance.Leaderboards.AlliancePrevious.League.ToString() : string.Empty);

            m_nameText.text = Singleton<PlayerState>.Instance.Alliance.Alliance.Name;
            m_rankText.text = string.Format("#{0}", alliance.Leaderboards.AlliancePrevious != null ? alliance.Leaderboards.AlliancePrevious.Rank.ToString() : string.Empty);
            m_levelText.text = alliance.Leaderboards.AlliancePrevious != null ? alliance.Leaderboards.AlliancePrevious.AllianceLevel.ToString() : string.Empty;
            m_rawArc.text = string.Format("<img=arc_raw/> {0}", alliance.Leaderboards.AlliancePrevious != null ? alliance.Leaderboards.AlliancePrevious.Score.ToString("N0") : string.Empty);
        }


        // The faction enum is cast to int to index AllianceHUBScreen.FactionMappings, so every
        // faction value must be a valid index into that table.
        m_banner.CurrentElement = AllianceHUBScreen.FactionMappings[(int)alliance.Alliance.FactionType];

        m_sigilNode.sprite = m_sigilData.GetImageForFaction(alliance.Alliance.FactionType);
    }

    private void PopulateLeaderboardList(List<MM.Online.Models.ServerAllianceRank> alliances)
    {
        ClearList();

        // This is min(count, 6). A list of 2 builds 2 rows, and an empty list builds none after
        // the old rows are cleared.
        int entryCount = alliances.Count < RANK_MAX_ENTRIES ? alliances.Count : RANK_MAX_ENTRIES;

        for(int a=0;a< entryCount;a++)
        {
            AllianceLeaderboardEntry leaderboard = null;

            if (a < LARGE_RANK_MAX_ENTRIES) {

                leaderboard = Instantiate(m_entryLargePrefab);
            }else
            {
                leaderboard = Instantiate(m_entrySmallPrefab);
            }

            MM.Online.Models.ServerAllianceRank rankEntry = alliances[a];

            // Passing false for worldPositionStays keeps the prefab's local layout under the
            // parent instead of its world position.
            leaderboard.transform.SetParent(m_leaderboardEntryParent, false);
            leaderboard.Initialise(rankEntry.Rank, rankEntry.AllianceLevel, rankEntry.AllianceName, rankEntry.Score, rankEntry.AllianceFactionType);
        }
    }

    private void ClearList()
    {
        // GetComponentInChildren checks the object itself first, so it returns the parent's own
        // Transform. Iterating a Transform visits its direct children, so every existing row is
        // destroyed.
        foreach(Transform child in m_leaderboardEntryParent.GetComponentInChildren<Transform>())
        {
            if(child != m_leaderboardEntryParent)
            {
                // Destroy takes effect at the end of the frame, so old rows still exist while the
                // new ones are added.
                DestroyObject(child.gameObject);
            }
        }
    }
}
