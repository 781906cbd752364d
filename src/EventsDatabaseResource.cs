/*
 * A typed resource for EventsDatabase assets, with an empty parameterless constructor.
 */
using UnityEngine;

public class EventsDatabaseResource : Resource<EventsDatabase>
{
    public EventsDatabaseResource()
    {
    }
}
