/*
 * Holds map city definitions grouped by difficulty, plus per-difficulty settings, in a
 * ScriptableObject reached through GameManifest. Each city lookup goes through GetCities, which
 * copies the matching difficulty's city list into a fresh list, empty when the difficulty has no
 * entry; the callers then scan that list linearly. Init and SetDifficultySettings fill this data
 * at run time.
 */
using System;
using System.Collections.Generic;
using Definitions;
using MelriLor.Core;
using UnityEngine;

public class MapDatabase : ScriptableObject
{
	public static MapDatabase Instance
	{
		get
		{
			return GameManifest.Instance.Map;
		}
	}

	public List<MapAreaDefinition> GetCities(MM.Online.Models.MapDifficulty difficulty)
	{
		// A new list on each call, so callers can modify it without touching the stored
		// definitions.
		List<MapAreaDefinition> cities = new List<MapAreaDefinition>();
		MapDifficultyDefinition defs = m_difficulties.Find(md => md.Difficulty == difficulty);
		if (defs != null)
		{
			cities.AddRange(defs.Cities);
		}
		return cities;
	}

	/// <summary>
	/// Sums stars and node counts over every city of the difficulty; both outputs are 0 when it has
	/// no cities.
	/// </summary>
	public void GetCitiesInfo(MM.Online.Models.MapDifficulty difficulty, out int totalStars,out int totalNodes)
	{
		totalStars = 0;
		totalNodes = 0;
		List<MapAreaDefinition> currentCities = GetCities(difficulty);
		for(int i = 0;i<currentCities.Count;i++)
		{
			totalStars += currentCities[i].TotalStars;
			totalNodes += currentCities[i].TotalNodes;
		}

	}

	public int TotalStarsForDifficulty(MM.Online.Models.MapDifficulty difficulty)
	{
		int totalStars = 0;
		List<MapAreaDefinition> currentCities = GetCities(difficulty);
		for (int i = 0; i < currentCities.Count; i++)
		{
			totalStars += currentCities[i].TotalStars;
		}
		return totalStars;
	}

	/// <summary>
	/// Matches on CityIndex rather than list position; a miss is logged and returns null.
	/// </summary>
	public MapAreaDefinition GetCity(int cityIndex, MM.Online.Models.MapDifficulty difficulty = MM.Online.Models.MapDifficulty.Normal)
	{
		List<MapAreaDefinition> currentCities = GetCities(difficulty);
		for (int i = 0; i < currentCities.Count; ++i)
		{
			var city = currentCities[i];
			if (city.CityIndex == cityIndex)
			{
				return city;
			}
		}

		Log.Error("Missing City: {0}", cityIndex);

		return null;
	}

	/// <summary>
	/// Finds the city by reference in list order and returns the entry after it. Returns null when
	/// the city is absent or is the last one, for example the third of three cities.
	/// </summary>
	public MapAreaDefinition GetNextCity(MapAreaDefinition city, MM.Online.Models.MapDifficulty difficulty = MM.Online.Models.MapDifficulty.Normal)
	{
		var cityIndex = -1;

		List<MapAreaDefinition> currentCities = GetCities(difficulty);
		for (int i = 0; i < currentCities.Count; ++i)
		{
			var thisCity = currentCities[i];
			if (city == thisCity)
			{
				cityIndex = i;
				break;
			}
		}

		var nextIndex = cityIndex + 1;
		MapAreaDefinition nextCity = null;
		if (cityIndex != -1 && nextIndex < currentCities.Count)
		{
			nextCity = currentCities[nextIndex];
		}

		return nextCity;
	}

	/// <summary>
	/// Searches cities, then zones, then nodes in order and returns the first node whose Number
	/// equals mapIndex; both outputs are null on a miss.
	/// </summary>
	public bool FindNodeByNumber(int mapIndex, out MapAreaDefinition area, out MapNodeDefinition node, MM.Online.Models.MapDifficulty difficulty = MM.Online.Models.MapDifficulty.Normal)
	{
		List<MapAreaDefinition> currentCities = GetCities(difficulty);
		for (int i = 0; i < currentCities.Count; ++i)
		{
			var city = currentCities[i];

			for (int j = 0; j < city.Zones.Count; ++j)
			{
				for (int k = 0; k < city.Zones[j].Nodes.Count; ++k)
				{
					var curNode = city.Zones[j].Nodes[k];
					if (curNode.Number == mapIndex)
					{
						area = city;
						node = curNode;
						return true;
					}
				}
			}
		}

		area = null;
		node = null;
		return false;
	}

	/// <summary>
	/// Replaces the city list of an existing entry for that difficulty, or adds a new entry; the
	/// incoming list object itself is stored, not copied.
	/// </summary>
	public void Init(MapDifficultyDefinition cities)
	{
		MapDifficultyDefinition mapDiffDef = m_difficulties.Find(md => md.Difficulty == cities.Difficulty);
		if (mapDiffDef == null)
		{
			mapDiffDef = new MapDifficultyDefinition();	
			mapDiffDef.Difficulty = cities.Difficulty;
			m_difficulties.Add(mapDiffDef);
		}
		mapDiffDef.Cities = cities.Cities;

	}

	public void SetDifficultySettings(List<DifficultySettingsDefinition> list)
	{
		m_difficultySettings = list;
	}

	/// <summary>
	/// Returns the RequiredMasterLevel of the first settings entry for the difficulty.
	/// </summary>
	public int GetRequiredMasterLevel(MM.Online.Models.MapDifficulty difficulty)
	{
		DifficultySettingsDefinition diffDef = m_difficultySettings.Find(d => d.Difficulty == difficulty);
		return diffDef.RequiredMasterLevel;
	}

	[SerializeField] private List<DifficultySettingsDefinition> m_difficultySettings;
	[SerializeField] private List<MapDifficultyDefinition> m_difficulties = new List<MapDifficultyDefinition>();

	private static MapDatabase s_instance = null;
}
