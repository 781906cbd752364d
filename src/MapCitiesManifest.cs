/*
 * Maps map area identifiers to city resources through a serialized list of names.
 */
using UnityEngine;
using Definitions;

[CreateAssetMenu(menuName = "Manifests/Cities")]
public class MapCitiesManifest : Manifest
{
	[SerializeField]
	CityResource[] m_cities;

	/// <summary>
	/// Compares the definition's Identifier with each Name case-sensitively; the first match wins
	/// and null means none.
	/// </summary>
	public MapCityResource GetCityResource(MapAreaDefinition definition)
	{
		for(int i = 0; i < m_cities.Length; ++i)
		{
			if(definition.Identifier == m_cities[i].Name)
			{
				return m_cities[i].City;
			}
		}

		return null;
	}


    [System.Serializable]
    public struct CityResource
    {
        public string Name;
        public MapCityResource City;
    }
}
