/*
 * A ScriptableObject list of event definitions, reached through the GameManifest. Definitions are
 * looked up by identifier.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventsDatabase : ScriptableObject
{
    [SerializeField]
    List<Definitions.EventDefinition> m_events = new List<Definitions.EventDefinition>();

    public static EventsDatabase Instance
    {
        get { return GameManifest.Instance.EventsDatabase; }
    }

    public List<Definitions.EventDefinition> Events
    {
        get { return m_events; }
    }

    public void Init(List<Definitions.EventDefinition> events)
    {
        // Keeps the caller's list itself, so later changes to that list are seen through Events.
        m_events = events;
    }

    /// <summary>
    /// Get an Event from the Event Database
    /// </summary>
    public Definitions.EventDefinition GetEventDefinition(string eventID)
    {
        // Find returns the first matching definition, or null when none matches.
        Definitions.EventDefinition definition = m_events.Find((Definitions.EventDefinition e) =>
        {
            return e.Identifier == eventID;
        });

        if (definition == null)
        {
            Debug.LogErrorFormat("Event Definition for {0} not found!", eventID);
        }

        // A missing definition is logged and still returned as null, so callers must handle null.
        return definition;
    }
}
