/*
 * Paged popup that lists the player's artefacts under rarity tabs and lets the monster being shown
 * equip, unequip or sell them. Show builds one list per rarity, sorted by translated name and
 * skipping artefacts with a pending sale, then chooses the starting tab and page. ChangeTab passes
 * paging inputs to the PagingPopulator base, and ShowCurrentPage fills a fixed pool of UIArtefact
 * icons for that page. Toggle and sell events from the icons lead to equip, unequip or the sell
 * confirmation. When the inventory reports a sale, the lists are rebuilt if they no longer match
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Definitions;
using MelriLor.Core;
using UnityEngine.UI;
using MM.Online;

public class UIArtefactChange : PagingPopulator
{
	// Const.
	public int ItemsPerPage;

	// Serialize.
	public UIArtefact Prefab;
	public Text EmptyMessage;
	public UIConfirmArtefactChange ConfirmChange;
	public UIConfirmSelling       ConfirmSelling;

	public List<UIArtefactTab> Tabs;
	public List<UIArtefact>    ArtefactsList;

	public event Action ScreenClosed = () => {};

	// Private.
	private UIMonsterDetailsData         m_data;
	private MonsterDefinition            m_monsterDefinition;
	private List<Artefact>               m_artefacts;
	/// <summary>
	/// Holds one list for each of the three rarities. ChangeTab, ShowCurrentPage and UpdateTabBadge
	/// index it directly, so Show must fill all three before any of them runs.
	/// </summary>
	private Dictionary<ArtefactDefinition.ArtefactRarity, List<Artefact>> m_artefactsCache;
	private UIArtefactTab                m_activeTab;
	/// <summary>
	/// Artefacts sent for sale whose ArtefactSold event has not yet arrived. PopulateArtefactList
	/// leaves them out, and the set is cleared on Hide and on disable.
	/// </summary>
	private HashSet<Artefact> m_artefactsBeingSold = new HashSet<Artefact>();

	public UIArtefactTab GetActiveTab {
		get {
			// With no tab chosen yet, the first tab is used, so Tabs needs at least one entry.
			if (m_activeTab == null) {
				m_activeTab = Tabs[0];
			}
			return m_activeTab;
		}
	}

	/// <summary>
	/// With goToEquippedArtefact set, this opens the page that holds the monster's equipped
	/// artefact. If nothing is equipped, it opens the first artefact the monster's level allows,
	/// searching legendary, then rare, then common. If nothing qualifies, it opens the first tab at
	/// page 1. Without the flag, it keeps the active tab and the current page, which is how a
	/// rebuild after a sale keeps the player's place.
	/// </summary>
	private void SetDefaultTab(bool goToEquippedArtefact)
	{
		if (goToEquippedArtefact)
		{
			if (m_monsterDefinition.Artefact != null)
			{
				// The equipped artefact is matched by the owner's monster identifier on each
				// artefact, not by the definition stored in m_monsterDefinition.Artefact.
				Artefact equippedArtefact = m_artefacts.Find((Artefact a) => { return a.MonsterDefinition != null && a.MonsterDefinition.Identifier == m_monsterDefinition.Identifier; });

				if (ShowArtefact(equippedArtefact))
				{
					return;
				}
			}
			else
			{
				List<Artefact> legendary = m_artefactsCache[ArtefactDefinition.ArtefactRarity.legendary];

				if (ShowArtefactInList(legendary))
				{
					return;
				}

				List<Artefact> rare = m_artefactsCache[ArtefactDefinition.ArtefactRarity.rare];

				if (ShowArtefactInList(rare))
				{
					return;
				}

				List<Artefact> common = m_artefactsCache[ArtefactDefinition.ArtefactRarity.common];

				if (ShowArtefactInList(common))
				{
					return;
				}
			}

			ChangeTab(Tabs[0]);

		}
		else
		{
			ChangeTab(GetActiveTab, CurrentPage);
		}
	}

	private void OnEnable ()
	{
		base.OnEnable();

		Tabs.ForEach(delegate(UIArtefactTab tab) {
			tab.Clicked += ChangeTab;
		});

		// Sales are watched only while the popup is enabled, so a sale confirmed while it is
		// hidden triggers no rebuild.
		Singleton<PlayerState>.Instance.Artefacts.ArtefactSold += OnArtefactSold;
		PageChanged += ShowCurrentPage;
	}

	private void OnDisable()
	{
		base.OnDisable();

		PageChanged -= ShowCurrentPage;
		Singleton<PlayerState>.Instance.Artefacts.ArtefactSold -= OnArtefactSold;
		m_artefactsBeingSold.Clear();

		if (ArtefactsList != null)
		{
			// Icon handlers are attached per page in ShowCurrentPage, so every icon in the pool is
			// detached here.
			ArtefactsList.ForEach(delegate(UIArtefact skill) {
				skill.Toggled -= OnArtefactToggle;
			});
			ArtefactsList.ForEach(delegate(UIArtefact skill) {
				skill.Selling -= OnArtefactSelling;
			});
		}

		Tabs.ForEach(delegate(UIArtefactTab tab) {
			tab.Clicked -= ChangeTab;
		});

		// ScreenClosed fires on every disable, including Hide and deactivation of a parent object.
		ScreenClosed();
	}

	public void ChangeTab(UIArtefactTab tab)
	{
		ChangeTab(tab, 1);
	}

	public void ChangeTab(UIArtefactTab tab, int page)
	{
		if (GetActiveTab != null)
		{
			// The previous tab is turned off before the new one is turned on, so only one tab
			// looks active even when the same tab is chosen again.
			GetActiveTab.ToggleActive(false);
		}

		tab.ToggleActive(true);
		
		m_activeTab = tab;

		// These values feed the base class's FirstItemIndex and LastItemIndex, which
		// ShowCurrentPage reads.
		CurrentPage   = page;
		MaxItemsOnScreen = ItemsPerPage;
		TotalItems = m_artefactsCache[tab.Rarity].Count;
		
		Refresh();
		UpdateTabBadges();
		// ShowCurrentPage is also subscribed to PageChanged, but it is called directly here so
		// that a tab switch redraws even if the page number does not change.
		ShowCurrentPage();
	}

	private void PopulateArtefactList(ArtefactDefinition.ArtefactRarity rarity, Dictionary<Artefact, string> nameCache)
	{
		Localization localization = Singleton<Localization>.Instance;
		// FindAll returns a new list. It is stored in the cache before sorting, and the sort
		// happens in place, so the cached list ends up sorted.
		List<Artefact> filteredArtefactList = m_artefacts.FindAll((Artefact a) => { return a.Definition.Rarity == rarity && !m_artefactsBeingSold.Contains(a); });
		m_artefactsCache[rarity] = filteredArtefactList;

		// nameCache is shared across the three rarity calls in one Show, so each artefact's name
		// is translated at most once even though every comparison needs two names.
		filteredArtefactList.Sort(delegate(Artefact a, Artefact b) {
			string nameA, nameB;
			if (!nameCache.TryGetValue(a, out nameA))
			{
				nameA = localization.Translate(a.Definition.Identifier);
				nameCache.Add(a, nameA);
			}
			if (!nameCache.TryGetValue(b, out nameB))
			{
				nameB = localization.Translate(b.Definition.Identifier);
				nameCache.Add(b, nameB);
			}
			// string.CompareTo compares by the current culture, so the order follows the
			// translated names.
			return nameA.CompareTo(nameB);

		});
	}
	
	public void Show(UIMonsterDetailsData data, bool goToEquippedArtefact)
	{
		m_data = data;
		m_monsterDefinition = data.Monster;
		// A fresh cache is built on each Show, and m_artefacts points at PlayerState's artefact
		// collection.
		m_artefactsCache = new Dictionary<ArtefactDefinition.ArtefactRarity, List<Artefact>>();
		m_artefacts = Singleton<PlayerState>.Instance.Artefacts;
		Dictionary<Artefact, string> nameCache = new Dictionary<Artefact, string>();
		PopulateArtefactList(ArtefactDefinition.ArtefactRarity.common, nameCache);
		PopulateArtefactList(ArtefactDefinition.ArtefactRarity.rare, nameCache);
		PopulateArtefactList(ArtefactDefinition.ArtefactRarity.legendary, nameCache);
		// The tab and page are set while the object is still inactive, so each tab's OnEnable
		// already finds the right active tab when SetActive turns it on.
		SetDefaultTab(goToEquippedArtefact);
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		m_artefactsBeingSold.Clear();
		gameObject.SetActive(false);
	}

	void OnArtefactSelling(Artefact artefact)
	{
		// In debug data the sell request is ignored, and no confirmation opens.
		if (!m_data.IsDebug) {
			ConfirmSelling.Show(SellYes, null, artefact);
		}
	}

	void OnArtefactSold(Artefact artefact)
	{
		// Show is called with false, so a rebuild keeps the active tab and the current page.
		m_artefactsBeingSold.Remove(artefact);

		if (!IsCacheValid())
		{
			Show(m_data, false);
		}
	}

	/// <summary>
	/// The cache is valid only when every cached artefact is still in the inventory and the cached
	/// total equals the inventory count. Example: with 10 cached and one of them sold, the
	/// inventory holds 9, TrueForAll fails, and Show rebuilds. An artefact added to the inventory
	/// also breaks the count match.
	/// </summary>
	bool IsCacheValid()
	{
		int activeCount = 0;
		HashSet<Artefact> allArtefacts = new HashSet<Artefact>(Singleton<PlayerState>.Instance.Artefacts);

		foreach (List<Artefact> rarity in m_artefactsCache.Values)
		{
			activeCount += rarity.Count;

			if (!rarity.TrueForAll(a => allArtefacts.Contains(a)))
			{
				return false;
			}
		}

		return Singleton<PlayerState>.Instance.Artefacts.Count == activeCount;
	}

	void SellYes(Artefact artefact)
	{
		Singleton<ArtefactsInventory>.Instance.Sell(artefact);
		// The artefact is only marked pending here. The lists are rebuilt later, when
		// OnArtefactSold finds the cache out of date.
		m_artefactsBeingSold.Add(artefact);
	}

	void OnArtefactToggle(Artefact artefact, bool toggleIsOn)
	{
		if (m_data.IsDebug) {
			HandleDebug(artefact, toggleIsOn);
		} else {
			HandleNormal(artefact, toggleIsOn);
		}
	}

	private void HandleDebug(Artefact artefact, bool toggleIsOn)
	{
		// Debug mode edits the monster definition directly, with no inventory call, then redraws
		// every icon.
		if (toggleIsOn)
		{
			m_monsterDefinition.Artefact = artefact.Definition;
		}
		else if (m_monsterDefinition.Artefact.Identifier == artefact.Definition.Identifier)
		{
			m_monsterDefinition.Artefact = null;
		}

		RefreshToggles();
	}
	
	private void HandleNormal(Artefact artefact, bool toggleIsOn)
	{
		if (toggleIsOn)
		{
			// Any owner with a positive identifier counts as equipped, including this monster
			// itself, and that case asks for confirmation.
			bool artefactAlreadyEquipped = artefact.MonsterDefinition != null && artefact.MonsterDefinition.Identifier > 0;

			if (artefactAlreadyEquipped)
			{
				// The confirmation names the artefact's current owner and this monster. Cancelling
				// only redraws the icons so that the toggle returns to its real state.
				ConfirmChange.Show(CallbackYes, CallbackNo, artefact, m_monsterDefinition.LocalizedNameWithColour);
			}
			else
			{
				CallbackYes(artefact);
			}
		}
		else if (artefact.MonsterDefinition != null && artefact.MonsterDefinition.Identifier == m_monsterDefinition.Identifier)
		{
			Singleton<ArtefactsInventory>.Instance.UnEquip(artefact, m_monsterDefinition);
			RefreshToggles();
		}
	}
	
	void RefreshToggles()
	{
		ArtefactsList.ForEach(delegate (UIArtefact a) {
			a.Refresh();
		});
	}

	// Confirm changing which monster the artefact is equipped to.
	void CallbackYes(Artefact artefact)
	{
		// Unequip current artefact.
		if (m_monsterDefinition.Artefact != null)
		{
			Artefact currentArtefact = Singleton<PlayerState>.Instance.Artefacts.Find((Artefact a) => { return a.MonsterDefinition != null && a.MonsterDefinition.Identifier == m_monsterDefinition.Identifier; });

			// The monster's current artefact is released locally before Equip runs, so no monster
			// is left holding two artefacts.
			currentArtefact.MonsterDefinition = null;
		}

		Singleton<ArtefactsInventory>.Instance.Equip(artefact, m_monsterDefinition);

		RefreshToggles();
	}

	// Cancel changing which monster the artefact is equipped to.
	void CallbackNo(Artefact artefact)
	{
		RefreshToggles();
	}

	void ShowCurrentPage()
	{	
		// Hide all.
		ArtefactsList.ForEach(delegate(UIArtefact a) {
			// Every pooled icon is hidden first, so slots left over from a fuller page stay
			// hidden.
			a.gameObject.SetActive(false);
		});

		List<Artefact> filtered = m_artefactsCache[GetActiveTab.Rarity];
		
		if (filtered == null || filtered.Count == 0) {
			EmptyMessage.text = Singleton<Localization>.Instance.Translate("NO_ARTEFACTS");
			EmptyMessage.gameObject.SetActive(true);

			return;
		}

		EmptyMessage.gameObject.SetActive(false);

		int firstItem = FirstItemIndex;
		int lastItem = LastItemIndex;
		
		// indexInArtefacts walks the page's range in the sorted list, and indexInIconList walks
		// the pool from slot 0, so the pool needs at least ItemsPerPage icons.
		for (int indexInArtefacts = firstItem, indexInIconList = 0; indexInArtefacts < lastItem; indexInArtefacts++, indexInIconList++) {
			
			Artefact artefact = filtered[indexInArtefacts];
			UIArtefact skillIcon = ArtefactsList[indexInIconList];

			//we subscribe / unsubscribe here because our toggles aren't aware when we replace things
			skillIcon.Toggled -= OnArtefactToggle;
			// Removing the handlers before adding them keeps exactly one subscription per icon
			// when a slot is reused across pages.
			skillIcon.Selling -= OnArtefactSelling;

			// EarlyInit runs before the icon is activated and Init runs after it; this order is
			// kept for every slot.
			skillIcon.EarlyInit(artefact);
			skillIcon.gameObject.SetActive(true);
			skillIcon.Init(artefact, m_data);
			
			skillIcon.Toggled += OnArtefactToggle;
			skillIcon.Selling += OnArtefactSelling;
		}
	}

	void UpdateTabBadges()
	{
		UpdateTabBadge(ArtefactDefinition.ArtefactRarity.common);
		UpdateTabBadge(ArtefactDefinition.ArtefactRarity.rare);
		UpdateTabBadge(ArtefactDefinition.ArtefactRarity.legendary);
	}

	void UpdateTabBadge(ArtefactDefinition.ArtefactRarity rarity)
	{
		bool foundNew = false;

		foreach (Artefact artefact in m_artefactsCache[rarity])
		{
			// The tab's new marker shows if any artefact of that rarity is new; the search stops
			// at the first one found.
			if (Badges.ArtefactIsNew(artefact))
			{
				foundNew = true;
				break;
			}
		}

		// A tab must exist for each rarity, since SetNewVisible is called on the result without a
		// check.
		UIArtefactTab tab = Tabs.Find(delegate (UIArtefactTab t) { return t.Rarity == rarity; });
		tab.SetNewVisible(foundNew);
	}

	bool ShowArtefact(Artefact artefact)
	{
		if (artefact == null)
		{
			return false;
		}

		ArtefactDefinition.ArtefactRarity rarity = artefact.Definition.Rarity;
		UIArtefactTab tab = Tabs.Find(delegate (UIArtefactTab t) { return t.Rarity == rarity; });
		// The index is found by reference equality against the sorted cached list.
		int index = m_artefactsCache[rarity].FindIndex(delegate (Artefact t) { return t == artefact; });

		if (artefact != null && tab != null && index != -1)
		{
			// Pages start at 1. Example: index 7 with ItemsPerPage 6 gives 7 / 6 = 1, plus 1,
			// which is page 2.
			int page = index / ItemsPerPage + 1;
			ChangeTab(tab, page);

			return true;
		}

		return false;
	}

	bool ShowArtefactInList(List<Artefact> artefactList)
	{
		foreach (Artefact artefact in artefactList)
		{
			// Artefacts whose LevelRestriction is above the monster's UncappedLevel are skipped,
			// so the default view lands on one it can equip.
			bool isMonsterLargeEnoughToEquip = m_monsterDefinition.UncappedLevel >= artefact.Definition.LevelRestriction;

			if (isMonsterLargeEnoughToEquip && ShowArtefact(artefact))
			{
				return true;
			}
		}

		return false;
	}
}
