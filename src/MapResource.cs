/*
 * A typed resource for MapDatabase assets, with an empty parameterless constructor.
 */
using UnityEngine;

public class MapResource : Resource<MapDatabase>
{
    public MapResource()
    {
    }
}
