/*
 * Acts as a scene loader that loads and shows the player's active map city, reloading the map
 * window only when the active city differs from the one shown. While enabled it listens for
 * MapCityUpdated and reruns Load when the city changes. It also sends city travel requests and
 * finishes nodes in a batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;

public class MapManager : SceneSingleton<MapManager> , ISceneLoader
{
	/// <summary>
	/// Starts as an empty delegate, so EnterCity can raise it with no subscribers.
	/// </summary>
	public static Action<MapCity> CityEntered = delegate(MapCity a) { };
	public MapCity City { get { return m_currentCity; } }

	public List<MapNode> CleaningNodes { get; private set; }
	/// <summary>
	/// When the map was reached to open the gacha, that window is shown and the flag cleared, so it
	/// opens only once. After one more frame, the boot loader is told loading is done and any
	/// travel popup is hidden.
	/// </summary>
	public IEnumerator Load()
	{
		if(GachaPortal.OpenGachaFromMap)
		{
			WindowManager.Show("Gacha");
			GachaPortal.OpenGachaFromMap = false;
		}
		MM.Log.DebugYellow("Map Load");

		var city = PlayerState.Instance.ActiveMap.City;
		if (m_currentCity != city)
		{
			MM.Log.DebugYellow("Reloading City!");
			m_currentCity = city;
			yield return m_window.Load();
		}
		var firstNode = m_currentCity.Nodes[0];


		// next
		yield return null;

		// we're done
		SceneSingleton<BootLoader>.Instance.Loaded();		
		m_cityPopulator.HideTravelPopup();
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	private void OnEnable()
	{
		PlayerStateMapBase.MapCityUpdated += OnMapCityUpdate;
	}

	private void OnDisable()
	{
		PlayerStateMapBase.MapCityUpdated -= OnMapCityUpdate;
		// Forgetting the city forces the next Load to reload the window.
		m_currentCity = null;
	}

	private void OnMapCityUpdate(MapCity city)
	{
		if (m_currentCity != city)
			StartCoroutine(Load());
	}

	public void TravelToCity(int index, MM.Online.Models.MapDifficulty difficulty)
	{
		StartCoroutine(TravelToCityCoroutine(index, difficulty));
	}

	private IEnumerator TravelToCityCoroutine(int index, MM.Online.Models.MapDifficulty difficulty)
	{
		// The popup is hidden here only on failure; on success it stays up until a Load finishes.
		m_cityPopulator.ShowTravelPopup();

		var response = MM.Online.Requests.Map.GoToCity(index, difficulty);
		yield return response;

		if (!response.IsSuccessful)
		{
			m_cityPopulator.HideTravelPopup();
		}
	}

	public void FinishNodes()
	{
		if (m_currentCity != null)
		{
			bool showStory = true;
			int MapNodesCount = m_currentCity.Nodes.Count - 1;
			// Walks from the last node down, so only the highest-index node that has stars but is
			// unfinished gets its end story. With nodes 2 and 4 qualifying, node 4 shows a story
			// and node 2 does not.
			for (int i = MapNodesCount; i >= 0; --i)
			{
				var node = m_currentCity.Nodes[i];
				if (!node.Finished && node.Stars > 0)
				{
					node.Finish(showStory);
					showStory = false;
				}
			}
		}
	}

	public void EnterCity()
	{
		MapManager.CityEntered(m_currentCity);
	}

	private MapCity m_currentCity;

	[SerializeField] private MapWindow m_window;
	[SerializeField] private MapCityPopulator m_cityPopulator;

	private MapDatabase m_database;

	private List<MapCity> Cities = new List<MapCity>();

	private bool m_loaded;

}
