/*
 * Asset holding map zone populators; Name returns the asset's own name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Manifests/City")]
public class MapCityManifest : Manifest
{
	public MapZonePopulator[] Regions;

    public string Name
    {
        get { return name; }
    }
}
