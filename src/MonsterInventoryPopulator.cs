/*
 * Connects the monster grid to a shared selection context for the player's line-up. On enable it
 * sets the context to Player state, subscribes to context and grid events, builds the grid from
 * the context's filter and marks monsters already picked; OnDisable removes the same handlers.
 * Clicking a portrait toggles it through the context, holding opens the details window, and Next
 * or Battle is shown depending on whether helpers are enabled and enough monsters are picked.
 */
using System.Collections.Generic;
using System.Linq;
using Definitions;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class MonsterInventoryPopulator : MonoBehaviour
{
    public WindowScene WindowScene;

    public Button NextButton;
    public Button BattleButton;

    [SerializeField]
    private MonsterSelectContext m_context;

    private MonsterCollectionPopulator m_populator;

    void Awake()
    {
        // OnEnable relies on this sibling populator being on the same GameObject.
        m_populator = GetComponent<MonsterCollectionPopulator>();
    }

    public void OnEnable()
    {
        m_context.CurrentState = MonsterSelectContext.State.Player;

        m_context.MonsterRemoved += OnMonsterRemoved;
        m_context.MonsterFilterChanged += OnMonsterFilterDataChanged;
        m_context.ContextRefreshed += OnContextRefreshed;

        m_populator.PortraitClicked += OnPortraitClicked;
        m_populator.PortraitHeld += OnPortraitHeld;

        // Init comes first so MarkSelected can find the new portraits; only the shown page gets
        // marked.
        m_populator.Init(m_context.FilterData, false);
        UpdateNextButton();

        for (var i = 0; i < m_context.PlayerMonsters.Count; ++i)
        {
            m_populator.MarkSelected(m_context.PlayerMonsters[i], true);
        }

        NextButton.onClick.AddListener(ShowHelperScreen);
        BattleButton.onClick.AddListener(GoToBattle);
    }

    public void OnDisable()
    {
        m_context.MonsterRemoved -= OnMonsterRemoved;
        m_context.MonsterFilterChanged -= OnMonsterFilterDataChanged;
        m_context.ContextRefreshed -= OnContextRefreshed;

        m_populator.PortraitClicked -= OnPortraitClicked;
        m_populator.PortraitHeld -= OnPortraitHeld;

        NextButton.onClick.RemoveListener(ShowHelperScreen);
        BattleButton.onClick.RemoveListener(GoToBattle);
    }

    private void OnPortraitClicked(MonsterPortrait portrait)
    {
        // Clicks are ignored while the tutorial view is showing during the third battle.
        if (NUF.ThirdBattle() && SceneSingleton<TutorialView>.Instance.Viewing) return;

        // The add is tried first; if the context refuses it, the click is tried as a removal, and
        // the portrait changes only when one of the calls returns true.
        if (m_context.AddPlayerMonster(portrait.Monster))
        {
            portrait.ShowSelectedState(true);
            UpdateNextButton();
        }
        else if (m_context.RemovePlayerMonster(portrait.Monster))
        {
            portrait.ShowSelectedState(false);
            UpdateNextButton();
        }
    }

    private void OnPortraitHeld(MonsterPortrait portrait)
    {
        var context = new UMonsterDetailsContext();
        context.Selected = portrait.Monster;
        // The list follows the populator's sorted order across all pages and leaves out tier-0
        // monsters, though the held monster itself is kept as Selected.
        context.Monsters = new List<UIMonsterDetailsData>(m_populator.AllMonsters.Count);
        for (var i = 0; i < m_populator.AllMonsters.Count; ++i)
        {
            var m = m_populator.AllMonsters[i];
            if (m.Type.Tier > 0)
            {
                context.Monsters.Add(new UIMonsterDetailsData(m, upgrade: true, kingdomReward: false, progressBar: true));
            }
        }

        WindowManager.Show("MonsterDetails", context);
    }

    void OnMonsterRemoved(MonsterDefinition definition)
    {
        m_populator.MarkSelected(definition, false);
        UpdateNextButton();
    }

    private void OnContextRefreshed(MonsterSelectContext.State state)
    {
        UpdateNextButton();
    }

    /// <summary>
    /// Example: in the third battle with 2 monsters picked, the minimum of 3 is not met, so both
    /// buttons are hidden; once met, exactly one of them shows.
    /// </summary>
    public void UpdateNextButton()
    {
        // need X monster to show next button
        int minAmount = 1;
        if (NUF.SecondBattle())
        {
            minAmount = 2;
        }
        else if (NUF.ThirdBattle() || NUF.FourthBattle() || NUF.FifthBattle())
        {
            minAmount = 3;
        }

        var enabledHelper = NUF.HelperEnabled();
        var monsterAmountMeet = m_context.PlayerMonsters.Count >= minAmount;

        NextButton.gameObject.SetActive(enabledHelper && monsterAmountMeet);
        BattleButton.gameObject.SetActive(!enabledHelper && monsterAmountMeet);
    }

    public void OpenMonsterFilterPopup()
    {
        m_context.OpenFilterPopup(true);
    }

    private void OnMonsterFilterDataChanged(MonsterFilterData data)
    {
        if (data != null)
        {
            // Init rebuilds the portraits and loses their selected look, so the picked monsters
            // are marked again.
            m_populator.Init(data, false);

            for (var i = 0; i < m_context.PlayerMonsters.Count; ++i)
            {
                m_populator.MarkSelected(m_context.PlayerMonsters[i], true);
            }
        }
    }

    public void GoToBattle()
    {
        // After this, neither button reacts to clicks until the next OnEnable adds the listeners
        // again.
        NextButton.onClick.RemoveListener(ShowHelperScreen);
        BattleButton.onClick.RemoveListener(GoToBattle);

        SceneSingleton<TutorialView>.Instance.Finish();
        m_context.Commit();
    }

    public void ShowHelperScreen()
    {
        WindowScene.Trigger("Next");
    }
}
