/*
 * Builds and drives the travel screen: one row per city for the chosen difficulty, plus three
 * difficulty tabs. Awake creates the rows once. Show sets up the tabs and opens the player's
 * current difficulty through OnTabChange, which highlights a tab and calls PopulateEntries.
 * PopulateEntries fills the rows with progress and node ranges, then scrolls to a city. A row's
 * travel button calls OnTravelPressed, which asks the map manager to travel and then closes the
 * window.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Definitions;
using MM.Online.Models;
using MelriLor.Core;

public class TravelWindow : Window, IShowable
{
	[SerializeField]
	private TravelLocationEntry m_locationTemplate;

	[SerializeField]
	private RectTransform m_content;

	[SerializeField]
	private UnityEngine.UI.ScrollRect m_contentScroll;

    [SerializeField]
    private TravelDifficultyTab m_normalTab;

    [SerializeField]
    private TravelDifficultyTab m_hardTab;

    [SerializeField]
    private TravelDifficultyTab m_masterTab;

	private PlayerStateMap m_playerMap;
	private MapDatabase m_mapDatabase;

	/// <summary>
	/// The row count is fixed in Awake from the Normal cities, so another difficulty is shown only
	/// if it has at least this many cities.
	/// </summary>
	private int m_maxCities;

	private List<TravelLocationEntry> m_locationEntries = new List<TravelLocationEntry>();

	private void Awake()
	{
		m_mapDatabase = MapDatabase.Instance;
		m_playerMap = Singleton<PlayerState>.Instance.Map;
        var difficulty = MapDifficulty.Normal;
        m_maxCities = m_mapDatabase.GetCities(difficulty).Count;

        for (int i = 0; i < m_maxCities; i++)
		{
			var locationEntry = UnityEngine.Object.Instantiate<TravelLocationEntry>(m_locationTemplate);
			locationEntry.transform.SetParent(m_content, false);
			m_locationEntries.Add(locationEntry);
		}

		// After Reverse, index 0 holds the row created last, so the first city sits at the bottom
		// of the list and later cities stack above it.
		m_locationEntries.Reverse();
	}

	public void Show()
    {
        m_normalTab.Initialise(this, MapDifficulty.Normal);
        m_hardTab.Initialise(this, MapDifficulty.Hard);
        m_masterTab.Initialise(this, MapDifficulty.Master);

		MapDifficulty playingDifficulty = m_playerMap.CurrentDifficulty;
        OnTabChange(playingDifficulty);
    }

	private void PopulateEntries(MapDifficulty difficulty)
	{
		var cities = m_mapDatabase.GetCities(difficulty);

        // With fewer cities than rows, every row is hidden; the zero check only decides the case
        // where m_maxCities is also zero.
        if (cities.Count == 0 || cities.Count < m_maxCities)
        {
            DisableEntries();
            return;
        }

		var playerCity = m_playerMap.City.Definition;

		int totalNodes, currentTotalLastNode;
		m_mapDatabase.GetCitiesInfo(difficulty, out totalNodes, out currentTotalLastNode);

		RectTransform currentCityTransform = null;
		RectTransform highestCityTransform = null;

		var highestCity = m_playerMap.HighestUnlockedCity(difficulty);

		// Walks the cities from last to first, counting node ranges down. If currentTotalLastNode
		// starts at 22 and the cities have 10 and 12 nodes, city 1 shows 11 to 22. Then 12 is
		// subtracted, and city 0 shows 1 to 10.
		for (int i = m_maxCities - 1; i >= 0; i--)
		{
			var city = cities[i];
			var totalCityNodes = city.TotalNodes;

			int currentCityStartNode = currentTotalLastNode - (totalCityNodes - 1);
			var locationEntry = m_locationEntries[i];
			PlayerCityMapProgress playerCityProgress = null;
			RectTransform entryTransform = locationEntry.GetComponent<RectTransform>();
			// Progress is keyed by list index plus one, so index 0 is looked up as 1; the same
			// value becomes the row's CityIndex.
			var zeroIndexSave = i + 1;
			if (m_playerMap.PlayerCities.ContainsKey(difficulty))
            {
				if(m_playerMap.GetProgressForCity(difficulty, zeroIndexSave, out playerCityProgress) && playerCityProgress == null)
                {
                    // we want to show all the city difficulties available even without a progress, so fabricate the progress
                    playerCityProgress = PlayerCityMapProgress.FabricateCompleted(difficulty, zeroIndexSave, city.Identifier, city.TotalStars);
                }
            }

			PlayerCityMapProgress previousPlayerCityProgress = null;
			// The previous city's progress decides newUnlock, which needs that city's last node
			// played and no progress here yet. For the first city, the lookup asks for key 0.
			m_playerMap.GetProgressForCity(difficulty, zeroIndexSave - 1, out previousPlayerCityProgress);
			var active = city == playerCity;
			var newUnlock = previousPlayerCityProgress != null && previousPlayerCityProgress.LastNodePlayed && playerCityProgress == null;

			if (city == highestCity)
			{
				highestCityTransform = entryTransform;
			}

			if (active)
			{
				currentCityTransform = entryTransform;
			}

			// Only the first city of a difficulty at or below the player's highest can be flagged
			// here, and only while it has no progress.
			bool newDifficultyUnlock = difficulty <= m_playerMap.HighestDifficulty && playerCityProgress == null && zeroIndexSave == 1;

			locationEntry.Init(this, cities[i], active, (zeroIndexSave), playerCityProgress, currentCityStartNode, currentTotalLastNode, newDifficultyUnlock ||newUnlock);
			locationEntry.gameObject.SetActive(true);
			currentTotalLastNode -= totalCityNodes;
		}

		// Scrolls to the current city's row if one matched, otherwise to the highest unlocked
		// city's row, which may also be null.
		StartCoroutine(ScrollToSelected(currentCityTransform != null ? currentCityTransform : highestCityTransform));
	}

	private System.Collections.IEnumerator ScrollToSelected(RectTransform entry)
	{
		// Waits one frame so the rows filled this frame can be laid out before their sizes are
		// read.
		yield return null;

		var viewHeight = m_contentScroll.GetComponent<RectTransform>().rect.height;
		var contentHeight = m_contentScroll.content.rect.height;
		var maxOffset = contentHeight - viewHeight;

		float entryYPos = 0;
		if(entry != null)
		{
			entryYPos = contentHeight + entry.localPosition.y;
		}

		var viewMidPoint = viewHeight * 0.5f;

		// Aims to centre the entry in the view. With content 1000, view 400 and entry y -200,
		// entryYPos is 800 and the offset is (800 - 200) / 600 = 1, the top; values outside 0 to 1
		// are clamped.
		var normalisedOffset = (entryYPos - viewMidPoint) / maxOffset;

		m_contentScroll.verticalNormalizedPosition = Mathf.Clamp01(normalisedOffset);
	}
	
	public void OnTravelPressed(TravelLocationEntry entry)
	{
        SceneSingleton<MapManager>.Instance.TravelToCity(entry.CityIndex, entry.Difficulty);
		Back();
    }

	private void DisableEntries()
	{
		for (int i = 0; i < m_locationEntries.Count; i++)
		{
			m_locationEntries[i].gameObject.SetActive(false);
		}
	}

    public void OnTabChange(MapDifficulty difficulty)
    {
        switch(difficulty)
        {
            case MapDifficulty.Normal:  m_normalTab.SetActive(true);
                                        m_hardTab.SetActive(false);
                                        m_masterTab.SetActive(false);
				break;
            case MapDifficulty.Hard:    m_normalTab.SetActive(false);
                                        m_hardTab.SetActive(true);
                                        m_masterTab.SetActive(false);
				break;
            case MapDifficulty.Master:  m_normalTab.SetActive(false);
                                        m_hardTab.SetActive(false);
                                        m_masterTab.SetActive(true);
				break;
        }

        // Rows are refilled even for a difficulty none of the cases match, and the tabs stay as
        // they were.
        PopulateEntries(difficulty);
    }

	public void Back()
	{
		MM.Log.DebugYellow("Back");
		Singleton<WindowFlow>.Instance.Trigger("Back");
	}
}
