/*
 * A typed resource for MapCityManifest assets, with no members of its own.
 */
using UnityEngine;

public class MapCityResource : Resource<MapCityManifest>
{
}
