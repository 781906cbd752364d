/*
 * Shows one page of a monster collection in a fixed set of slots. Init stores the list, optionally
 * sorts it with the context's filter and raid flags, and sizes the paging control. Every refresh,
 * including each page change, clears all slots and spawns pooled portraits for the current index
 * window, then raises OnPortraitsCreated. Portrait clicks and information presses are re-raised as
 * events, with holds flagged as coming from the collection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Definitions;

public class NewMonsterSelectPopulator : MonoBehaviour
{
    [SerializeField]
    protected MonsterPortrait m_monsterPortaitPrefab;
    [SerializeField]
    protected List<MonsterSelectSlot> m_portraitHolders;
    [SerializeField]
    protected PagingPopulator m_pagingNavigation;
    [SerializeField]
    public NewMonsterSelectContext m_context;

    /// <summary>
    /// The full list across all pages. After sorting it is the list returned by the sorter.
    /// </summary>
    private List<MonsterDefinition> m_allMonsters = new List<MonsterDefinition>();

    public event Action OnPortraitsCreated = delegate { };
    public event Action<MonsterPortrait> OnPortraitClicked = delegate { };
    public event Action<MonsterPortrait, bool> OnPortraitHeld = delegate { };

    public List<MonsterDefinition> AllMonsters
    {
        get
        {
            return m_allMonsters;
        }
    }

    public NewMonsterSelectContext SelectContext
    {
        get
        {
            return m_context;
        }
    }

    public List<MonsterSelectSlot> PortraitHolders
    {
        get
        {
            return m_portraitHolders;
        }
        private set
        {
            m_portraitHolders = value;
        }
    }

    /// <summary>
    /// Page changes rebuild the slots only while this component is enabled.
    /// </summary>
    void OnEnable()
    {
        if (m_pagingNavigation)
        {
            m_pagingNavigation.PageChanged += RefreshInventory;
        }
    }

    void OnDisable()
    {
        if (m_pagingNavigation)
        {
            m_pagingNavigation.PageChanged -= RefreshInventory;
        }
    }

    public void Init(List<MonsterDefinition> monsters, bool sort, MonsterPortrait.MonsterPortraitContext context)
    {
        // A null list keeps the previous monsters and slots.
        if (monsters == null)
        {
            return;
        }

        m_allMonsters = monsters;
        if (sort)
        {
            bool disableRaidAttack = context.DisableRaidAttackState;
            bool disableRaidDefense = context.DisableRaidDefenderState;
            m_allMonsters = MonsterFilterSorter.Instance.GetSortedList(m_allMonsters, m_context.FilterData, disableRaidAttack, disableRaidDefense);
        }

        // The paging control is given the total count and the number of slots, and it computes the
        // index window read below.
        if (m_pagingNavigation != null)
        {
            m_pagingNavigation.TotalItems = m_allMonsters.Count;
            m_pagingNavigation.MaxItemsOnScreen = m_portraitHolders.Count;
            m_pagingNavigation.Refresh();
        }

        RefreshInventory();
    }

	public void RefreshInventory()
	{
        ClearInventory();
		PopulateInventory();
	}

    /// <summary>
    /// The window maps onto the slots starting at slot 0. For example, with 6 slots, indices 12 to
    /// 17 fill slots 0 to 5. The window must not be larger than the slot count.
    /// </summary>
    private void PopulateInventory()
    {
        int firstItem = FirstItemIndex();
        int lastItem = LastItemIndex();
        int holderIndex = 0;
        for (int i = firstItem; i < lastItem; i++)
        {
            MonsterSelectSlot slot = m_portraitHolders[holderIndex];
            MonsterPortrait portrait = CreatePortrait(slot, m_allMonsters[i]);
            slot.SetMonster(portrait);
            holderIndex++;
        }

        OnPortraitsCreated();
    }

    public MonsterPortrait CreatePortrait(MonsterSelectSlot slot, MonsterDefinition definition)
    {
        // A null definition spawns nothing, and the slot is given null.
        if (definition == null)
        {
            return null;
        }

        MonsterPortrait portrait = SceneSingleton<ObjectPool>.Instance.SpawnByComponent(m_monsterPortaitPrefab, slot.PortraitHolder.transform);
        portrait.SetMonsterAndContext(definition, m_context.PortraitContext);
        portrait.Clicked += PortraitClicked;
        portrait.InformationClicked += PortraitHeld;
        portrait.UpdateInfoText(m_context.FilterData);
        return portrait;
    }

    private void PortraitClicked(MonsterPortrait portrait)
    {
        OnPortraitClicked(portrait);
    }

    /// <summary>
    /// Holds in the collection are flagged false, so the context opens details over the full
    /// collection.
    /// </summary>
    public void PortraitHeld(MonsterPortrait portrait)
    {
        OnPortraitHeld(portrait, false);
    }

    public void ClearInventory()
    {
        for (int i = 0; i < PortraitHolders.Count; i++)
        {
            if (!PortraitHolders[i].Empty)
            {
                PortraitHolders[i].Clear();
            }
        }
    }

    /// <summary>
    /// Only the current page's portraits are searched, and the search stops at the first match.
    /// Monsters on other pages are marked again through PortraitsCreated when their page is built.
    /// </summary>
    public void MarkSelected(MonsterDefinition definition, bool selected)
    {
        for (int i = 0; i < PortraitHolders.Count; i++)
        {
            MonsterPortrait portrait = PortraitHolders[i].Portrait;
            if (portrait != null && portrait.Monster.Equals(definition)) {
                portrait.ShowSelectedState(selected);
                break;
            }
        }
    }

    public int FirstItemIndex()
    {
        if (m_pagingNavigation != null)
        {
            return m_pagingNavigation.FirstItemIndex;
        }

        return 0;
    }

    /// <summary>
    /// This is an exclusive end. Without paging it is the smaller of the monster and slot counts.
    /// For example, 4 monsters and 6 slots give 4.
    /// </summary>
    public int LastItemIndex()
    {
        if (m_pagingNavigation != null)
        {
            return m_pagingNavigation.LastItemIndex;
        }

        return Mathf.Min(m_allMonsters.Count, PortraitHolders.Count);
    }

    /// <summary>
    /// The new slots are used from the next refresh. The slots already filled are not cleared here.
    /// </summary>
    public void SetPortraitHolders( List<MonsterSelectSlot> holders )
    {
        PortraitHolders = holders;
    }
}
