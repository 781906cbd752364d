/*
 * Fills a fixed set of lineup slots with portraits for the selected monsters and keeps a list of
 * those monsters in step with the filled slots. Adding uses the first empty slot, and removing
 * clears whichever slot holds the monster. Clicks and information presses on spawned portraits are
 * re-raised as events, with holds flagged as coming from the lineup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Definitions;

public class NewMonsterSelectLineupPopulator : MonoBehaviour
{
    [SerializeField]
    public MonsterPortrait m_monsterPortaitPrefab;
    [SerializeField]
    private List<MonsterSelectSlot> m_portraitSlots;
    [SerializeField]
    private NewMonsterSelectContext m_context;
    /// <summary>
    /// Holds one entry for each filled slot. Entries are added and removed together with the slot's
    /// portrait.
    /// </summary>
    private List<MonsterDefinition> m_selectedMonsters = new List<MonsterDefinition>();

    public event Action<MonsterPortrait> OnPortraitClicked = delegate { };
    public event Action<MonsterPortrait, bool> OnPortraitHeld = delegate { };

    public List<MonsterDefinition> SelectedMonsters
    {
        get
        {
            return m_selectedMonsters;
        }
    }

    public List<MonsterSelectSlot> PortraitHolders
    {
        get
        {
            return m_portraitSlots;
        }
        private set
        {
            m_portraitSlots = value;
        }
    }

    /// <summary>
    /// A null list leaves the lineup untouched. Otherwise the lineup is rebuilt from scratch.
    /// Entries that are null, duplicated or beyond the slot count are dropped: with 3 slots and 5
    /// monsters, only the first 3 are placed.
    /// </summary>
    public void Init(List<MonsterDefinition> selected)
    {
        if (selected == null)
        {
            return;
        }

        // Clearing first keeps the list and the slots from holding earlier entries.
        ClearInventory();
        for (int i = 0; i < selected.Count; i++)
        {
            MonsterDefinition definition = selected[i];
            AddPlayerMonster(definition);
        }
    }

    public void ClearInventory()
    {
        for (int i = 0; i < m_portraitSlots.Count; i++)
        {
            if (!m_portraitSlots[i].Empty)
            {
                m_portraitSlots[i].Clear();
            }
        }

        m_selectedMonsters.Clear();
    }

    /// <summary>
    /// Only updates the info text on filled slots, using the context's current filter.
    /// </summary>
    public void RefreshPortraits()
    {
        for (int i = 0; i < m_portraitSlots.Count; i++)
        {
            MonsterSelectSlot slot = m_portraitSlots[i];
            if (!slot.Empty)
            {
                slot.Portrait.UpdateInfoText(m_context.FilterData);
            }
        }
    }

    public bool AddPlayerMonster(MonsterDefinition definition)
    {
        if (definition == null)
        {
            return false;
        }

        // Duplicates are detected with ==, so the same definition cannot occupy two slots.
        if (SelectedMonsters.Exists(x => x == definition))
        {
            return false;
        }

        MonsterSelectSlot holder = FindFreePlayerSlot();
        if (holder == null)
        {
            return false;
        }

        // The portrait is parented under the slot's holder object before the slot takes ownership
        // of it.
        MonsterPortrait portrait = CreatePortrait(holder.PortraitHolder, definition);
        portrait.UpdateInfoText(m_context.FilterData);
        holder.SetMonster(portrait);

        SelectedMonsters.Add(definition);
        return true;
    }

    public bool RemovePlayerMonster(MonsterDefinition definition)
    {
        if (definition == null)
        {
            return false;
        }

        // Slots are searched by content, so removal works whatever order the list and the slots
        // are in.
        MonsterSelectSlot slot = m_portraitSlots.Find(x => x.Contains(definition));
        if (slot != null)
        {
            slot.Clear();
            SelectedMonsters.Remove(definition);
            return true;
        }

        return false;
    }

    private MonsterPortrait CreatePortrait(GameObject parent, MonsterDefinition definition)
    {
        MonsterPortrait portrait = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_monsterPortaitPrefab, parent.transform);
        portrait.SetMonsterAndContext(definition, m_context.PortraitContext);
        // An information press on a lineup portrait is raised as a hold, flagged true as coming
        // from the lineup.
        portrait.Clicked += PortraitClicked;
        portrait.InformationClicked += PortraitHeld;
        portrait.UpdateInfoText(m_context.FilterData);
        return portrait;
    }

    public void PortraitHeld(MonsterPortrait portrait)
    {
        OnPortraitHeld(portrait, true);
    }

    private void PortraitClicked(MonsterPortrait portrait)
    {
        OnPortraitClicked(portrait);
    }

    /// <summary>
    /// Returns the first empty slot in list order, or null when all slots are filled.
    /// </summary>
    public MonsterSelectSlot FindFreePlayerSlot()
    {
        return m_portraitSlots.Find(x => x.Empty);
    }
}
