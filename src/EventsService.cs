using System;
using System.Collections;
using System.Collections.Generic;
using Definitions;
using MM;
using MM.Online;
using MM.Online.Models;
using MelriLor.Core;
using MelriLor.FenbeLio;
using UnityEngine;

/// <summary>
/// Singleton service that owns the fetched map events, the selected event and the localization and
/// story assets loaded from its bundle.
/// </summary>
public class EventsService : Singleton<EventsService>
{
    /// <summary>
    /// Asset names looked up inside an event bundle; a bundle without them leaves the manifest or
    /// story database null.
    /// </summary>
    private const string LOC_MANIFEST_NAME = "EventLocalizationManifest";
    private const string STORY_DATABASE_NAME = "EventStoryDatabase";
    
    /// <summary>
    /// A delegate for reward qualification changes
    /// </summary>
    public delegate void QualifiedForRewardDel(int battleCount, Definitions.RewardDefinition reward, bool exitEvent);
    /// <summary>
    /// Called when the selected event map has been entered
    /// </summary>
    public event Action<MapEvent> EventEntered = delegate { };

    /// <summary>
    /// Called when the selected event map has been exited
    /// </summary>
    public event Action<MapEvent> EventExited = delegate { };

    /// <summary>
    /// Called when the selected event has expired
    /// Param tells whether the current node still qualifies for a reward
    /// </summary>
    public event Action<bool> EventExpired = delegate { };

    /// <summary>
    /// Called when the player qualifies for a reward either through
    /// battle count change detection in the map event status or through
    /// an update of player monsters
    /// Param is the highest battle count + reward that the player can qualify for
    /// </summary>
    public event QualifiedForRewardDel QualifiedForReward = delegate ( int battleCount, RewardDefinition reward, bool exitEvent ) { };
    private LocalizationDynamicManifest m_extendedLocalizationManifest = null;
    private StoryDatabase m_customStoryDatabase = null;

    /// <summary>
    /// Rebuilt on every Load, so references held across a reload point at stale MapEvent objects.
    /// </summary>
    readonly List<MapEvent> m_currentEvents = new List<MapEvent>();
    /// <summary>
    /// All fetched map events
    /// </summary>
    public List<MapEvent> CurrentEvents
    {
        get { return m_currentEvents; }
    }

    /// <summary>
    /// Currently selected map event (before entering)
    /// </summary>
    public MapEvent Selected { get; set; }

    /// <summary>
    /// Custom story db for event
    /// </summary>
    public StoryDatabase CustomStoryDatabase
    {
        get
        {
            return m_customStoryDatabase;
        }
    }

    //----------------------------------
    public void UpdateEventStatus()
    {
        StartCoroutine(UpdateEventStatusCoroutine());
    }

    /// <summary>
    /// Gets a map event by a given id
    /// </summary>
    public MapEvent GetEventForId(int eventId)
    {
        // Returns null when no fetched event has this id.
        return m_currentEvents.Find(e => e.EventID == eventId);
    }

    /// <summary>
    /// Requires Selected to be set; an expired or invalid status fires EventExpired and leaves the
    /// stored status untouched.
    /// </summary>
    IEnumerator UpdateEventStatusCoroutine()
    {
        var response = Events.RefreshEventStatus(Selected.EventID);
        yield return response;

        bool expired = response.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Collect;
        bool expiredWithoutReward = response.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Invalid;

        if (expired || expiredWithoutReward)
        {
            // Check if we're still on an eligible node
            var node = (MapNode)BattleContext.Instance.BattleState;
            var isQualifyingNode = Selected.GetReward(node.Number) != null;

            EventExpired(isQualifyingNode);
        }
        else
        {
            // Captured before UpdateStatus so the battle count comparison below uses the previous
            // value.
            var status = Selected.StatusData;

            // Make sure the event is updated after the popup has
            // used the reward from it's status data and not the updated one
            Selected.UpdateStatus(response.StatusData);

            // Fire off an event for the body to listen to and spawn a reward popup
            if (status.BattleCount != response.StatusData.BattleCount)
            {
                // Null when the new battle count has no reward entry, and listeners still receive
                // it.
                var reward = Selected.GetReward(response.StatusData.BattleCount);
                var exitEvent = response.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Complete;

                if (exitEvent)
                {
                    if (Selected.Definition.Type == Definitions.EventDefinition.EventType.Daily)
                    {
                        // Check if we completed a daily event
                        Achievements.DailyEventCompleted();
                    }
                    else if (Selected.Definition.Type == Definitions.EventDefinition.EventType.Weekly)
                    {
                        // Check if we completed a weekly event
                        Achievements.WeeklyEventCompleted();
                    }
                }

                // Fires only when the battle count changed, for example from 2 to 3, never on an
                // unchanged count.
                QualifiedForReward(response.StatusData.BattleCount, reward, exitEvent);
            }
        }
    }

    /// <summary>
    /// Loads any current event and provides the data needed to display it
    /// </summary>
    public IEnumerator Load()
    {
        // REFRESH THE EVENTS FROM BACKEND
        var response = Events.RefreshFenbeLioEvents();
        yield return response;

        var eventsDB = EventsDatabase.Instance;

        // Cleared before iterating, so a failed or empty response leaves no events at all.
        m_currentEvents.Clear();
        foreach (var item in response.Events)
        {
            var data = item.StatusData.EventData;

            string type;
            // Entries without an event type, or with a type other than daily or weekly, are
            // skipped silently.
            if (!data.TryGetTypedValue("event_type", out type)) continue;

            if (type == "daily" || type == "weekly")
            {
                // Attempt to get event data
                string eventId;
                if (!data.TryGetTypedValue("event_id", out eventId)) continue;
                var eventDefinition = eventsDB.GetEventDefinition(eventId);
                // Events unknown to the local definitions database are dropped rather than failing
                // the load.
                if (eventDefinition == null) continue;

                // Create an event container
                m_currentEvents.Add(new MapEvent(this, item, eventDefinition));
                Debug.Log(string.Format("<color=green>Adding event({0} - {1}): {2}</color>", item.FenbeLioEvent.ID, type, eventId));
            }
        }
    }

    public MapEvent GetCurrentEvent()
    {
        // When several events match, the last one in list order wins, because the loop does not
        // stop early.
        MapEvent currentEvent = null;

        // find event with in-progress or active state
        for (int i = 0; i < m_currentEvents.Count; i++)
        {
            switch (m_currentEvents[i].StatusData.Status)
            {
                case MapEventService.MapEventStatusResult.StatusType.New:
                case MapEventService.MapEventStatusResult.StatusType.Locked:
                case MapEventService.MapEventStatusResult.StatusType.Active:
                case MapEventService.MapEventStatusResult.StatusType.Complete:
                    {
                        currentEvent = m_currentEvents[i];
                        // This break only leaves the switch, not the for loop.
                        break;
                    }
            }
        }

        return currentEvent;
    }

    /// <summary>
    /// Downloads the event assets and selects the event
    /// </summary>
    public IEnumerator OpenEvent(MapEvent mapEvent, Animator loadingPopup)
    {
        // Fetch the corresponding asset bundle for this event
        if (mapEvent.HasAssetBundle)
        {
            if (mapEvent.AssetBundle == null)
            {
                // Wait for a running prefetch
                if (mapEvent.FetchingBundle)
                {
                    loadingPopup.gameObject.SetActive(true);
                    // Waits for a prefetch already running; closing the loading popup ends the
                    // wait and cancels opening.
                    yield return new WaitWhile(()=>
                    {
                        bool rule = true;
                        return mapEvent.FetchingBundle && loadingPopup.gameObject.activeSelf == rule;
                    });
                    if (!loadingPopup.gameObject.activeSelf)
                    {
                        yield break;
                    }
                }

                // The popup is shown only for downloads not yet in the cache, and closing it
                // cancels only in that case.
                var notCached = !mapEvent.IsAssetBundleCached;
                loadingPopup.gameObject.SetActive(notCached);
                // A second fetch while one runs returns at once, which is why the prefetch wait
                // above comes first.
                StartCoroutine(mapEvent.FetchAssetBundle(false));
                yield return new WaitWhile(() => mapEvent.FetchingBundle && loadingPopup.gameObject.activeSelf == notCached);
                if (notCached && !loadingPopup.gameObject.activeSelf)
                {
                    // The user has cancelled the loading screen
                    yield break;
                }

                // Exit the loading screen
                loadingPopup.GetComponent<Animator>().SetTrigger("Exit");
                if (mapEvent.AssetBundle == null)
                {
                    // Failed to fetch the bundle
                    MMError.LaunchPopup(ErrorType.PayloadDownloadFailed);
                    yield break;
                }
            }

            {
                // Load the localization manifest from that bundle to override and extend any missing values
                AssetBundleRequest requestLoc = mapEvent.AssetBundle.LoadAssetAsync<LocalizationDynamicManifest>(LOC_MANIFEST_NAME);
                AssetBundleRequest requestStory = mapEvent.AssetBundle.LoadAssetAsync<StoryDatabase>(STORY_DATABASE_NAME);

                // Both requests load in parallel, and the loop yields one frame until both finish.
                while (!requestLoc.isDone || !requestStory.isDone)
                {
                    yield return 0;
                }

                m_extendedLocalizationManifest = requestLoc.asset as LocalizationDynamicManifest;
                if (m_extendedLocalizationManifest != null)
                {
                    // attach custom loc
                    yield return Localization.Instance.AddLocalizationSet(m_extendedLocalizationManifest);
                }

                m_customStoryDatabase = requestStory.asset as StoryDatabase;
            }
        }

        // Set last, so a cancelled or failed open leaves the previous selection unchanged.
        Selected = mapEvent;
    }

    /// <summary>
    /// Closes the current event
    /// </summary>
    public void CloseCurrentEvent()
    {
        // Unload bundle if there is any loaded
        if (Selected.AssetBundle != null)
        {
            // Remove any attached localization
            Localization.Instance.RemoveLocalizationSet(m_extendedLocalizationManifest);
            m_extendedLocalizationManifest = null;
            m_customStoryDatabase = null;
            // Unload(true) also destroys the assets loaded from the bundle, so the manifest and
            // database references are cleared first.
            Selected.AssetBundle.Unload(true);
        }

        // Requires Selected to be non-null on entry.
        Selected = null;
    }

    /// <summary>
    /// Enters the currently selected event map and loads all resources
    /// </summary>
    public void EnterCurrentEvent()
    {
        StartCoroutine(EnterCurrentEventCoroutine());
    }

    /// <summary>
    /// Exits the currently selected event map and unloads all resources
    /// </summary>
    public void ExitCurrentEvent()
    {
        StartCoroutine(ExitCurrentEventCoroutine());
    }

    IEnumerator EnterCurrentEventCoroutine()
    {
        var response = Events.EnterMap(Selected.EventID);
        yield return response;

        if (response.IsSuccessful)
        {
            EventEntered(Selected);
        }
        else
        {
            CloseCurrentEvent();
            // On a failed enter the bundle is released before BootLoader.Loaded is called.
            SceneSingleton<BootLoader>.Instance.Loaded();
        }
    }

    IEnumerator ExitCurrentEventCoroutine()
    {
        var response = Events.ExitMap(Selected.EventID);
        yield return response;

        if (response.IsSuccessful)
        {
            EventExited(Selected);
            // EventExited is raised while Selected is still set, before CloseCurrentEvent clears
            // it.
            CloseCurrentEvent();

            // Force a map refresh to get the correct segment/map visuals (also to overcome a caching issue with the custom map)
            PlayerStateMapBase.MapCityUpdated(PlayerState.Instance.Map.City);
        }
        else
        {
            SceneSingleton<BootLoader>.Instance.Loaded();
        }
    }
}
