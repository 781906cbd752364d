/*
 * Window for the events map that shows one tab for the daily event and one for the weekly event.
 * It routes tab actions into the open, story, enter, reward-collection and offer flows. Awake
 * creates both tab handlers, then either goes straight to the map overlay for an event
 * EventsService already has selected, or loads events. RefreshEvents reloads the service and
 * prefetches each event's city, plus its asset bundle on a local-area connection, then lets each
 * handler choose the event its tab shows. OnEnable adds the levelling, service and tab
 * subscriptions and OnDisable removes them, and most of these callbacks lead to a refresh.
 */
using MM;
using MM.Online;
using MelriLor.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEvents : Window
{
	/// <summary>
	/// Owns one tab button for a single event type. It splits the current events of that type into
	/// those waiting for collection and the rest.
	/// </summary>
	private class EventButtonHandler
	{
		private UIEventButton m_eventButton;

		private UIEvents m_uiEvents;

		private List<MapEvent> m_completeEvents = new List<MapEvent>();

		private List<MapEvent> m_activeEvents = new List<MapEvent>();

		public Definitions.EventDefinition.EventType Type
		{
			get;
			private set;
		}

		public EventButtonHandler(Definitions.EventDefinition.EventType type, UIEvents uiEvents)
		{
			Type = type;
			m_uiEvents = uiEvents;
			// Each handler instantiates its own tab from PrefabTab under TabsContainer. The tab
			// stays hidden until Init finds an event for it.
			m_eventButton = Object.Instantiate(uiEvents.PrefabTab);
			m_eventButton.transform.SetParent(uiEvents.TabsContainer, false);
			m_eventButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Called from the window's OnEnable and OnDisable, so the tab subscriptions are added and
		/// removed in matching pairs.
		/// </summary>
		public void OnEnable()
		{
			m_eventButton.Clicked += m_uiEvents.OnTabClick;
			m_eventButton.Claimed += m_uiEvents.OnTabClaimed;
			m_eventButton.Expired += m_uiEvents.OnTabExpired;
			m_eventButton.OfferClicked += m_uiEvents.OnShowOffer;
		}

		public void OnDisable()
		{
			m_eventButton.Clicked -= m_uiEvents.OnTabClick;
			m_eventButton.Claimed -= m_uiEvents.OnTabClaimed;
			m_eventButton.Expired -= m_uiEvents.OnTabExpired;
			m_eventButton.OfferClicked -= m_uiEvents.OnShowOffer;
		}

		public void Init()
		{
			EventsService instance = Singleton<EventsService>.Instance;
			m_activeEvents.Clear();
			m_completeEvents.Clear();
			for (int i = 0; i < instance.CurrentEvents.Count; i++)
			{
				MapEvent mapEvent = instance.CurrentEvents[i];
				if (mapEvent.Definition.Type == Type)
				{
					// An event whose status is not listed in this switch goes into neither list.
					switch (mapEvent.StatusData.Status)
					{
					case MapEventService.MapEventStatusResult.StatusType.Locked:
					case MapEventService.MapEventStatusResult.StatusType.New:
					case MapEventService.MapEventStatusResult.StatusType.Active:
					case MapEventService.MapEventStatusResult.StatusType.Complete:
						m_activeEvents.Add(mapEvent);
						break;
					case MapEventService.MapEventStatusResult.StatusType.Collect:
						m_completeEvents.Add(mapEvent);
						break;
					}
				}
			}
			// An event waiting for collection takes precedence over active ones, and only the
			// first event in the chosen list is shown. With one Active and one Collect weekly
			// event, for example, the tab shows the Collect one.
			if (m_completeEvents.Count > 0)
			{
				// Showing any tab reactivates the container that Init hid before loading.
				m_uiEvents.TabsContainer.gameObject.SetActive(true);
				m_eventButton.gameObject.SetActive(true);
				m_eventButton.Init(m_completeEvents[0]);
			}
			else if (m_activeEvents.Count > 0)
			{
				m_uiEvents.TabsContainer.gameObject.SetActive(true);
				m_eventButton.gameObject.SetActive(true);
				m_eventButton.Init(m_activeEvents[0]);
			}
			else
			{
				m_eventButton.gameObject.SetActive(false);
			}
		}
	}

	private const string LOC_MANIFEST_NAME = "EventLocalizationManifest";

	private const string OFFER_GRAPHICS_NAME = "EventOfferGraphics";

	public UIEventButton PrefabTab;

	public UIEventMapOverlay EventMapOverlayUI;

	public Transform TabsContainer;

	public Animator LoadingPopup;

	private PlayerState m_player;

	private List<EventButtonHandler> m_eventButtonHandlers = new List<EventButtonHandler>();

	private void Awake()
	{
		// Handlers are added daily first, then weekly, and every loop over them runs in that
		// order.
		m_eventButtonHandlers.Add(new EventButtonHandler(Definitions.EventDefinition.EventType.Daily, this));
		m_eventButtonHandlers.Add(new EventButtonHandler(Definitions.EventDefinition.EventType.Weekly, this));
		// With an event already selected, the overlay is shown for it at once and the tabs are not
		// loaded here.
		if (Singleton<EventsService>.Instance.Selected != null)
		{
			OnEventEntered(Singleton<EventsService>.Instance.Selected);
			Singleton<EventsService>.Instance.UpdateEventStatus();
		}
		else
		{
			TabsContainer.gameObject.SetActive(false);
			RefreshEvents();
		}
	}

	private void OnEnable()
	{
		m_player = Singleton<PlayerState>.Instance;
		m_player.Levelling.MasterLevelChanged += OnPlayerLevelledUp;
		int i = 0;
		for (int count = m_eventButtonHandlers.Count; i < count; i++)
		{
			m_eventButtonHandlers[i].OnEnable();
		}
		Singleton<EventsService>.Instance.EventEntered += OnEventEntered;
		Singleton<EventsService>.Instance.EventExited += OnEventExited;
		Singleton<EventsService>.Instance.EventExpired += OnEventExpired;
		Singleton<EventsService>.Instance.QualifiedForReward += OnQualifiedForReward;
	}

	private void OnDisable()
	{
		// m_player is assigned only in OnEnable. The Unity bool conversion skips the unsubscribe
		// when it was never set or has been destroyed.
		if ((bool)m_player)
		{
			m_player.Levelling.MasterLevelChanged -= OnPlayerLevelledUp;
		}
		int i = 0;
		for (int count = m_eventButtonHandlers.Count; i < count; i++)
		{
			m_eventButtonHandlers[i].OnDisable();
		}
		Singleton<EventsService>.Instance.EventEntered -= OnEventEntered;
		Singleton<EventsService>.Instance.EventExited -= OnEventExited;
		Singleton<EventsService>.Instance.EventExpired -= OnEventExpired;
		Singleton<EventsService>.Instance.QualifiedForReward -= OnQualifiedForReward;
	}

	public void RefreshEvents()
	{
		StartCoroutine(Init());
	}

	private IEnumerator Init()
	{
		// Tabs stay hidden while the service loads. A handler's Init reveals the container again
		// only if its tab has an event.
		TabsContainer.gameObject.SetActive(false);
		EventsService service = Singleton<EventsService>.Instance;
		yield return service.Load();
		// Asset bundles are prefetched only when reachability reports a local-area network
		// connection, not a carrier data connection.
		bool internetConnectionAvailable = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		foreach (MapEvent currentEvent in service.CurrentEvents)
		{
			Singleton<ResourceObjectPrefetcher>.Instance.PrefetchCity(currentEvent.Definition.CityDefinition, Singleton<ResourceObjectPrefetcher>.Instance.NodesToPrefetch, false);
			if (currentEvent.HasAssetBundle && internetConnectionAvailable)
			{
				// Each fetch runs as its own coroutine and is not awaited before the tabs are
				// initialized.
				StartCoroutine(currentEvent.FetchAssetBundle(true));
			}
		}
		int i = 0;
		for (int count = m_eventButtonHandlers.Count; i < count; i++)
		{
			m_eventButtonHandlers[i].Init();
		}
	}

	private void OnPlayerLevelledUp(long previousLevel, long currentLevel)
	{
		RefreshEvents();
	}

	private void OnEventEntered(MapEvent mapEvent)
	{
		TabsContainer.gameObject.SetActive(false);
		EventMapOverlayUI.Show(mapEvent);
	}

	private void OnEventExited(MapEvent mapEvent)
	{
		RefreshEvents();
	}

	public void ExitEvent()
	{
		EventMapOverlayUI.gameObject.SetActive(false);
		SceneSingleton<BootLoader>.Instance.Loading(false);
		Singleton<EventsService>.Instance.ExitCurrentEvent();
	}

	private void OnEventExpired(bool isQualifyingNode)
	{
		StartCoroutine(ShowExpiredPopup(isQualifyingNode));
	}

	private IEnumerator ShowExpiredPopup(bool isQualifyingNode)
	{
		string translatedText = Singleton<Localization>.Instance.Translate(isQualifyingNode ? "EVENT_EXPIRED_WITH_REWARD" : "EVENT_EXPIRED");
		ErrorContext context = new ErrorContext(translatedText, "OK", null);
		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
		// ExitEvent runs only after the player dismisses the popup.
		ExitEvent();
	}

	private void OnQualifiedForReward(int battleCount, Definitions.RewardDefinition reward, bool exitEvent)
	{
		WindowFlow.Trigger("EventRewardQualified", new UIRewardEventWindow.Context(battleCount, reward, this, exitEvent));
		// Refreshes the overlay so its preview moves on to the next qualifiable reward.
		EventMapOverlayUI.RefreshRewards();
	}

	public void OnTabClick(UIEventButton tab)
	{
		StartCoroutine(OnTabClickCoroutine(tab));
	}

	private IEnumerator OnTabClickCoroutine(UIEventButton tab)
	{
		EventsService service = Singleton<EventsService>.Instance;
		yield return service.OpenEvent(tab.Event, LoadingPopup);
		// The flow stops if opening did not leave this tab's event as the selected one.
		if (service.Selected != tab.Event)
		{
			yield break;
		}
		// New or Active events play the story's start sequence, if there is one, and then the
		// enter popup for their type. Collect events play the end sequence and then open the
		// reward collection window with the tab. Any other status does nothing after opening.
		if (tab.Event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Active || tab.Event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.New)
		{
			if (service.CustomStoryDatabase != null)
			{
				Definitions.StoryDefinition storyDefinition = service.CustomStoryDatabase.GetStory("EventStory");
				if (storyDefinition != null && storyDefinition.Start.Count > 0)
				{
					StoryScreenContext storyContext = new StoryScreenContext(tab.Event.AssetBundle);
					storyContext.Definition = storyDefinition;
					storyContext.Type = StoryType.EventStart;
					WindowFlow.Trigger("Story", storyContext);
					// The enter popup is triggered only after the story screen reports that it has
					// ended.
					yield return new WaitUntil(() => storyContext.StoryEnded);
				}
			}
			if (tab.Event.Definition.Type == Definitions.EventDefinition.EventType.Daily)
			{
				WindowFlow.Trigger("EventDailyEnterPopup", tab.Event);
			}
			else
			{
				WindowFlow.Trigger("EventWeeklyEnterPopup", tab.Event);
			}
		}
		else if (tab.Event.StatusData.Status == MapEventService.MapEventStatusResult.StatusType.Collect)
		{
			if (service.CustomStoryDatabase != null)
			{
				Definitions.StoryDefinition storyDefinition2 = service.CustomStoryDatabase.GetStory("EventStory");
				if (storyDefinition2 != null && storyDefinition2.End.Count > 0)
				{
					StoryScreenContext storyContext = new StoryScreenContext(tab.Event.AssetBundle);
					storyContext.Definition = storyDefinition2;
					storyContext.Type = StoryType.EventEnd;
					WindowFlow.Trigger("Story", storyContext);
					yield return new WaitUntil(() => storyContext.StoryEnded);
				}
			}
			WindowFlow.Trigger("EventRewardCollect", tab);
		}
	}

	public void OnShowOffer(UIEventButton tab)
	{
		StartCoroutine(ShowOfferCoroutine(tab));
	}

	private IEnumerator ShowOfferCoroutine(UIEventButton tab)
	{
		MapEvent ev = tab.Event;
		// A missing bundle is fetched first. The loading popup also works as a cancel signal,
		// because the coroutine quits if the popup is hidden while it waits.
		if (ev.AssetBundle == null)
		{
			if (ev.FetchingBundle)
			{
				LoadingPopup.gameObject.SetActive(true);
				// Waits until the running fetch ends or the loading popup is closed, and closing
				// the popup abandons the offer.
				yield return new WaitWhile(() => ev.FetchingBundle && LoadingPopup.gameObject.activeSelf);
				if (!LoadingPopup.gameObject.activeSelf)
				{
					yield break;
				}
			}
			// The loading popup is shown only when the bundle is not cached. The wait ends when
			// fetching stops or when the popup's active state no longer matches that choice.
			bool notCached = !ev.IsAssetBundleCached;
			LoadingPopup.gameObject.SetActive(notCached);
			StartCoroutine(ev.FetchAssetBundle(false));
			yield return new WaitWhile(() => ev.FetchingBundle && LoadingPopup.gameObject.activeSelf == notCached);
			// Only an uncached fetch can be cancelled by closing the popup.
			if (notCached && !LoadingPopup.gameObject.activeSelf)
			{
				yield break;
			}
			LoadingPopup.GetComponent<Animator>().SetTrigger("Exit");
			// A bundle that is still null after the fetch is reported as a payload download
			// failure.
			if (ev.AssetBundle == null)
			{
				MMError.LaunchPopup(ErrorType.PayloadDownloadFailed);
				yield break;
			}
		}
		// Both loads start before the wait, so they run at the same time. The asset names match
		// the LOC_MANIFEST_NAME and OFFER_GRAPHICS_NAME constants.
		AssetBundleRequest requestLoc = ev.AssetBundle.LoadAssetAsync("EventLocalizationManifest", typeof(LocalizationDynamicManifest));
		AssetBundleRequest requestOfferGraphics = ev.AssetBundle.LoadAssetAsync("EventOfferGraphics", typeof(EventOfferGraphics));
		yield return new WaitUntil(() => requestLoc.isDone && requestOfferGraphics.isDone);
		LocalizationDynamicManifest extendedLocalizationManifest = requestLoc.asset as LocalizationDynamicManifest;
		// The localization manifest is optional, but the offer graphics are required.
		if (extendedLocalizationManifest != null)
		{
			yield return Singleton<Localization>.Instance.AddLocalizationSet(extendedLocalizationManifest);
		}
		EventOfferGraphics offerGraphics = requestOfferGraphics.asset as EventOfferGraphics;
		if (offerGraphics == null)
		{
			Debug.Log("Missing EventOfferGraphics in AssetBundle!");
			Singleton<Localization>.Instance.RemoveLocalizationSet(extendedLocalizationManifest);
			// Unload(true) also destroys any assets already loaded from the bundle.
			ev.AssetBundle.Unload(true);
			yield break;
		}
		EventOfferContext offerContext = new EventOfferContext();
		offerContext.AssetBundle = ev.AssetBundle;
		offerContext.Graphics = offerGraphics;
		offerContext.EventID = ev.EventID;
		offerContext.PricingID = ev.OfferPricing;
		offerContext.RewardID = ev.OfferReward;
		offerContext.ExpireTime = ev.EndDate;
		State offerState = WindowFlow.Trigger("EventOffer", offerContext);
		// Waits for the offer state to become active and then to exit. Only then are the added
		// localization set removed and the bundle unloaded.
		yield return new WaitUntil(() => WindowFlow.ActiveState == offerState);
		yield return new WaitUntil(() => offerState.StateHasExited);
		Singleton<Localization>.Instance.RemoveLocalizationSet(extendedLocalizationManifest);
		ev.AssetBundle.Unload(true);
	}

	public void OnTabClaimed(UIEventButton tab)
	{
		RefreshEvents();
	}

	public void OnTabExpired(UIEventButton tab)
	{
		RefreshEvents();
	}
}
