/*
 * Coordinates a monster selection screen made of a paged collection populator and an optional
 * lineup populator. Portrait clicks from either side try to add the monster to the lineup and
 * otherwise remove it. Each change is mirrored in the collection's selected marks, the local
 * selected list, audio and the added or removed callbacks. Holding a portrait opens a details
 * window over the lineup or the whole collection. When that window closes, lineup monsters that
 * are no longer eligible are dropped. Callers set the monsters and the selection with SetMonsters
 * and SetSelectedMonsters before enabling, because OnEnable builds both panels from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MelriLor.Core;
using Definitions;

public class NewMonsterSelectContext : MonoBehaviour
{
    [Serializable]
    public class MonsterInformationContext
    {
        /// <summary>
        /// Flags copied into every details entry when a portrait is held.
        /// </summary>
        public bool IsDebug;
        public bool ArePlayerMonsters;
        public bool ShowButtons = true;
        public bool CanChangeSkills = true;
    }

    /// <summary>
    /// Shared by both populators for every portrait they spawn. Its Disable flags also relax the
    /// eligibility checks below.
    /// </summary>
    public MonsterPortrait.MonsterPortraitContext PortraitContext;
    public MonsterInformationContext HoldInformationContext;

    [SerializeField]
    private NewMonsterSelectPopulator m_populator;
    [SerializeField]
    private NewMonsterSelectLineupPopulator m_playerLineup;

    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    private AudioMonsterVoiceManager m_audioMonsterVoiceManager;

    private MonsterFilterData m_filterData;
    private List<MonsterDefinition> m_monsters;
    /// <summary>
    /// The list the lineup is rebuilt from. It is kept apart from the lineup's own list and updated
    /// alongside it on each add and remove.
    /// </summary>
    private List<MonsterDefinition> m_selectedMonsters;
    private bool m_selectionLocked;

    /// <summary>
    /// Raised after a click changes the lineup, and after post-details cleanup removes a monster.
    /// </summary>
    [Header("Populate Portraits Fields")]
    public Action<MonsterDefinition> OnMonsterAdded = delegate { };
    public Action<MonsterDefinition> OnMonsterRemoved = delegate { };
    public Action OnPortraitsCreated = delegate { };

    // We will be sorting the monsters by default
    private bool m_sortMonsters = true;

    public List<MonsterSelectSlot> LineUpSlots
    {
        get
        {
            return m_playerLineup.PortraitHolders;
        }
    }

    public List<MonsterSelectSlot> CollectionSlots
    {
        get
        {
            return m_populator.PortraitHolders;
        }
    }

    public List<MonsterDefinition> SelectedMonsters
    {
        get
        {
            return m_playerLineup.SelectedMonsters;
        }
    }

    public List<MonsterDefinition> AllMonsters
    {
        get
        {
            return m_populator.AllMonsters;
        }
    }

    /// <summary>
    /// Loaded lazily from the sorter's stored data on first read. Both populators read it when
    /// sorting and when setting portrait info text.
    /// </summary>
    public MonsterFilterData FilterData
    {
        get
        {
            if (m_filterData == null)
            {
                m_filterData = MonsterFilterSorter.Instance.StoredData;
            }

            return m_filterData;
        }

        set
        {
            m_filterData = value;
        }
    }

    public bool SelectionLocked
    {
        get
        {
            return m_selectionLocked;
        }

        set
        {
            m_selectionLocked = value;
        }
    }

    /// <summary>
    /// The audio services are cached here, so selection audio can only play after Start has run.
    /// </summary>
    void Start()
    {
        m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioMonsterVoiceManager = AudioMonsterVoiceManager.Instance;
    }

    void OnEnable()
    {
        // Collection clicks are routed here only when a lineup exists. Collection holds and page
        // creation are always routed.
        if (m_playerLineup)
        {
            m_playerLineup.OnPortraitClicked     += OnPortraitClicked;
            m_playerLineup.OnPortraitHeld        += OnPortraitHeld;
            m_populator.OnPortraitClicked        += OnPortraitClicked;
        }
        m_populator.OnPortraitHeld           += OnPortraitHeld;
        m_populator.OnPortraitsCreated       += PortraitsCreated;

        // Each enable starts unlocked and rebuilds both panels from the stored lists.
        m_selectionLocked = false;
        PopulateAll();
    }

    void OnDisable()
    {
        if (m_playerLineup)
        {
            m_playerLineup.OnPortraitClicked -= OnPortraitClicked;
            m_playerLineup.OnPortraitHeld    -= OnPortraitHeld;
            m_populator.OnPortraitClicked    -= OnPortraitClicked;
        }
        m_populator.OnPortraitHeld       -= OnPortraitHeld;
        m_populator.OnPortraitsCreated   -= PortraitsCreated;
    }

    public void PopulateAll()
    {
        PopluateLineup();
        PopulateCollection();
    }

    /// <summary>
    /// A null selection is replaced with an empty list, so the lineup is always initialised and
    /// cleared.
    /// </summary>
    public void PopluateLineup()
    {
        if (m_playerLineup)
        {
            if (m_selectedMonsters == null)
            {
                m_selectedMonsters = new List<MonsterDefinition>();
            }

            m_playerLineup.Init(m_selectedMonsters);
        }
    }

    /// <summary>
    /// With a null monster list, the populator keeps its previous contents.
    /// </summary>
    public void PopulateCollection()
    {
        m_populator.Init(m_monsters, m_sortMonsters, PortraitContext);
    }

    public void OnPortraitClicked(MonsterPortrait portrait)
    {
        //Disallow clicking remaining monsters during tutorial items focus
        if (NUF.ThirdBattle() && SceneSingleton<TutorialView>.Instance.Viewing)
        {
            return;
        }

        MonsterDefinition definition = portrait.Monster;

        // A monster already in the lineup fails to be added as a duplicate, so the same click
        // falls through to removal. That makes every click a toggle.
        if (AddMonster(portrait))
        {
            m_populator.MarkSelected(definition, true);

            TriggerSelectionAudio(true, definition);

            m_selectedMonsters.Add(definition);
            OnMonsterAdded(definition);
        }
        else if (RemoveMonster(portrait))
        {
            // The clicked portrait's own highlight is cleared here as well. This portrait can be
            // the lineup's copy, which MarkSelected does not search.
            portrait.ShowSelectedState(false);
            m_populator.MarkSelected(definition, false);

            TriggerSelectionAudio(false, definition);

            m_selectedMonsters.Remove(definition);
            OnMonsterRemoved(definition);
        }
    }

    /// <summary>
    /// Fails when the selection is locked or the monster is ineligible. Otherwise the lineup
    /// decides, rejecting null, duplicates or a full set of slots.
    /// </summary>
    public bool AddMonster(MonsterPortrait portrait)
    {
        if (m_selectionLocked || !IsMonsterValid(portrait.Monster))
        {
            return false;
        }
        return m_playerLineup.AddPlayerMonster(portrait.Monster);
    }

    /// <summary>
    /// Removal skips the eligibility check, so an ineligible monster can still be taken out.
    /// </summary>
    public bool RemoveMonster(MonsterPortrait portrait)
    {
        if (m_selectionLocked)
        {
            return false;
        }
        return m_playerLineup.RemovePlayerMonster(portrait.Monster);
    }

    public void LockSelection(bool locked)
    {
        m_selectionLocked = locked;
    }

    /// <summary>
    /// A hold in the lineup pages through the lineup monsters. A hold in the collection pages
    /// through the full, possibly sorted, collection.
    /// </summary>
    public void OnPortraitHeld(MonsterPortrait portrait, bool inLineup)
    {
        List<MonsterDefinition> s = AllMonsters;
		if(inLineup)
		{
			s = SelectedMonsters;
		}

        StartCoroutine(ShowPortraitInformation(portrait, s));
    }

    protected IEnumerator ShowPortraitInformation(MonsterPortrait portrait, List<Definitions.MonsterDefinition> monsterList)
    {
        UMonsterDetailsContext detailsContext = new UMonsterDetailsContext();
        detailsContext.Selected = portrait.Monster;
        // The capacity is sized from the collection, while the entries come from the given list.
        detailsContext.Monsters = new List<UIMonsterDetailsData>(m_populator.AllMonsters.Count);
        for (int i = 0; i < monsterList.Count; i++)
        {
            Definitions.MonsterDefinition monster = monsterList[i];

            // Null entries and monsters with tier 0 or below are left out of the details window.
            if (monster != null && monster.Type.Tier > 0)
            {
                MonsterInformationContext info = HoldInformationContext;
                var data = new UIMonsterDetailsData(monster, info.ShowButtons, info.IsDebug, info.CanChangeSkills, info.ArePlayerMonsters);
                detailsContext.Monsters.Add(data);
            }
        }

        // Swipes in progress are interrupted before the window opens.
        SceneSingleton<SwipePagingSingleton>.Instance.InteruptAllSwipeHandlers();

        State state = Singleton<WindowFlow>.Instance.Trigger("MonsterDetails", detailsContext);

        // First waits for the triggered state to become active, then for it to exit. The cleanup
        // below runs only after the window has closed.
        yield return new WaitUntil(() => Singleton<WindowFlow>.Instance.ActiveState == state);
        yield return new WaitUntil(() => state.StateHasExited);

        if (m_playerLineup != null)
        {
            // Walks backwards because a removal shrinks SelectedMonsters; the slot is found by
            // content, since slot order can differ from SelectedMonsters order.
            for (int i = SelectedMonsters.Count - 1; i >= 0; i--)
            {
                var selected = SelectedMonsters[i];
                if (!IsMonsterValid(SelectedMonsters[i]))
                {
                    // While locked, ineligible monsters stay in the lineup. A removal also clears
                    // the collection mark and the local list, and raises OnMonsterRemoved.
                    if (!m_selectionLocked && m_playerLineup.RemovePlayerMonster(selected))
                    {
                        m_populator.MarkSelected(selected, false);
                        m_selectedMonsters.Remove(selected);
                        OnMonsterRemoved(selected);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Raid defenders, raid attackers and monsters at 0 server health are rejected unless the
    /// portrait context disables that state. For example, a dead monster with DisableDeathState off
    /// returns false. Training monsters are rejected in every case.
    /// </summary>
    private bool IsMonsterValid(MonsterDefinition monster)
    {
        if (monster.IsRaidDefender && !PortraitContext.DisableRaidDefenderState)
        {
            return false;
        }

        if (monster.IsRaidAttacker && !PortraitContext.DisableRaidAttackState)
        {
            return false;
        }

        if (OnlineHelper.CurrentServerHealth(monster) == 0 && !PortraitContext.DisableDeathState)
        {
            return false;
        }

        if (MonsterEvolution.IsTraining(monster))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// After each collection page is built, the lineup monsters are marked again, so fresh
    /// portraits on that page show their selection.
    /// </summary>
    public void PortraitsCreated()
    {
        if (m_playerLineup != null)
        {
            List<MonsterDefinition> selected = m_playerLineup.SelectedMonsters;
            for (int i = 0; i < selected.Count; i++)
            {
                m_populator.MarkSelected(selected[i], true);
            }
        }
        OnPortraitsCreated();
    }

    protected void MonsterAdded(MonsterDefinition definition)
    {
        m_populator.MarkSelected(definition, true);
    }

    protected void MonsterRemoved(MonsterDefinition definition)
    {
        m_populator.MarkSelected(definition, false);
    }

    /// <summary>
    /// The stored data is reloaded, discarding any unsaved local filter, before it is handed to the
    /// popup.
    /// </summary>
    public void OpenFilterPopup(bool showSortingOptions = false)
    {
        // We want to load the last saved information that was used
        FilterData = MonsterFilterSorter.Instance.StoredData;

        SceneSingleton<WindowManager>.Instance.ShowPopup<MonsterFilterData>("MonsterFilterPopup", FilterData, OnFilterPopupClosed);
    }

    /// <summary>
    /// A null result leaves the filter and the panels as they were. Any other result replaces the
    /// filter and rebuilds both panels.
    /// </summary>
    private void OnFilterPopupClosed(MonsterFilterData data)
    {
        if (data != null)
        {
            FilterData = data;
            PopulateAll();
        }
    }

    /// <summary>
    /// Selecting plays the selected trigger and the monster's voice. Deselecting plays only the
    /// deselected trigger.
    /// </summary>
    private void TriggerSelectionAudio(bool select, MonsterDefinition monster)
    {
        if (select)
        {
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.MonsterSelectScreen.MonsterSelected);
            m_audioMonsterVoiceManager.PlayerMonsterVoice(monster, 100);
        }
        else
        {
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.MonsterSelectScreen.MonsterDeselected);
        }
    }

    /// <summary>
    /// Marks the lineup's monsters as seen, not the whole collection.
    /// </summary>
    public void MarkNewMonstersAsSeen()
    {
        foreach (MonsterDefinition monster in SelectedMonsters)
        {
            Badges.MarkMonsterSeen(monster);
        }
    }

    /// <summary>
    /// The sort argument defaults to false, so calling this without it turns off the sorting the
    /// field enables by default. The new list only shows after the next populate.
    /// </summary>
    public void SetMonsters(List<MonsterDefinition> monsters, bool sort = false)
    {
        m_monsters = monsters;
        m_sortMonsters = sort;
    }

    public void SetSelectedMonsters(List<MonsterDefinition> monsters)
    {
        m_selectedMonsters = monsters;
    }

    /// <summary>
    /// Clears the stored lists, the collection slots and the lock. The lineup slots are not touched
    /// here, and the next PopluateLineup starts from a new empty list.
    /// </summary>
    public void Reset()
    {
        m_monsters = null;
        m_selectedMonsters = null;
        m_populator.ClearInventory();
        m_selectionLocked = false;
    }
}
