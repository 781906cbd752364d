/*
 * Mirrors the context's selection in fixed line-up slots. An added monster gets a new portrait in
 * the helper slot if it has a helper type, otherwise in the first empty player slot, and it is not
 * shown when no player slot is free. Removal clears whichever slot holds the monster, context
 * state changes which slots are active, and filter changes refresh the info text of filled slots.
 * Clicking a line-up portrait asks the context to remove that monster.
 */
using System.Collections.Generic;
using Definitions;
using MelriLor;
using UnityEngine;

public class PlayerLineUpPopulator : MonoBehaviour
{
    public List<MonsterSelectSlot> PlayerSlots;
    public MonsterSelectSlot HelperSlot;
    public MonsterPortrait MonsterPortaitPrefab;
    public MonsterSelectContext Context;

    public void OnEnable()
    {
        Context.MonsterAdded += OnMonsterAdded;
        Context.MonsterRemoved += OnMonsterRemoved;
        Context.MonsterFilterChanged += OnMonsterFilterDataChanged;
        Context.ContextChanged += OnContextChanged;
    }

    public void OnDisable()
    {
        Context.MonsterAdded -= OnMonsterAdded;
        Context.MonsterRemoved -= OnMonsterRemoved;
        Context.MonsterFilterChanged -= OnMonsterFilterDataChanged;
        Context.ContextChanged -= OnContextChanged;

        // OnEnable only subscribes, so after this the line-up is filled again only by later
        // MonsterAdded events.
        ClearLineUp();
    }

    public void ClearLineUp()
    {
        PlayerSlots.ForEach(slot => slot.Clear());
        HelperSlot.Clear();
    }

    public MonsterSelectSlot FindFreePlayerSlot()
    {
        return PlayerSlots.Find(x => x.Empty);
    }

    private MonsterPortrait CreatePortrait(GameObject parent, MonsterDefinition definition)
    {
        var portrait = Instantiate(MonsterPortaitPrefab);
        portrait.Monster = definition;

        portrait.Clicked += OnMonsterPortraitClicked;
        // Holds go straight to the context's handler, not through this component.
        portrait.InformationClicked += Context.OnMonsterPortraitHeld;

        // With no parent the portrait stays at the scene root.
        if (parent)
        {
            portrait.transform.SetParent(parent.transform, false);
        }

        return portrait;
    }

    private void OnMonsterAdded(MonsterDefinition definition)
    {
        var slot = (definition.HelperType != HelperType.None) ? HelperSlot : FindFreePlayerSlot();

        if (slot != null)
        {
            var portrait = CreatePortrait(slot.PortraitHolder, definition);
            portrait.UpdateInfoText(Context.FilterData);

            slot.SetMonster(portrait);
        }
    }

    private void OnMonsterRemoved(MonsterDefinition definition)
    {
        // Player slots are searched first; the helper slot is checked only when none of them holds
        // the monster.
        var slot = PlayerSlots.Find(x => x.Contains(definition));
        if (slot != null)
        {
            slot.Clear();
        }
        else if (HelperSlot.Contains(definition))
        {
            HelperSlot.Clear();
        }
    }

    private void OnContextChanged(MonsterSelectContext.State state)
    {
        for (var i = 0; i < PlayerSlots.Count; ++i)
        {
            // Player state activates the player slots and Helper state the helper slot; any other
            // state deactivates all of them.
            PlayerSlots[i].SetActive(state == MonsterSelectContext.State.Player);
        }

        HelperSlot.SetActive(state == MonsterSelectContext.State.Helper);
    }

    void OnMonsterPortraitClicked(MonsterPortrait portrait)
    {
        if (portrait.Monster.HelperType != HelperType.None)
        {
            Context.RemoveHelperMonster(portrait.Monster);
        }
        else
        {
            Context.RemovePlayerMonster(portrait.Monster);
        }
    }

    void OnMonsterFilterDataChanged(MonsterFilterData data)
    {
        if (data != null)
        {
            for (var i = 0; i < PlayerSlots.Count; ++i)
            {
                var slot = PlayerSlots[i];
                if (!slot.Empty)
                {
                    slot.Portrait.UpdateInfoText(data);
                }
            }

            if (!HelperSlot.Empty)
            {
                HelperSlot.Portrait.UpdateInfoText(data);
            }
        }
    }
}
