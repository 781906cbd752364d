/*
 * Drives the monster details window: Show receives a list of monsters plus the selected one, pages
 * through them one per screen, and feeds the current entry to the Info, Skills and Gems panels.
 * Tab buttons report clicks to ChangeTab, which toggles panel visibility and records the active
 * tab. UpdateBadges reads that active tab to decide which skill or gem badges to mark as seen.
 * Handlers for paging, tab clicks, monster evolution and the artefact screen are added in OnEnable
 * and removed in OnDisable, and Show starts the level-up and evolution tutorial steps when the NUF
 * battle checks pass.
 */
using MM;
using MelriLor;
using MelriLor.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Input to Show; Selected is overwritten with the displayed monster whenever the page changes.
/// </summary>
public class UMonsterDetailsContext
{
    public Definitions.MonsterDefinition Selected { get; set; }
    public List<UIMonsterDetailsData> Monsters { get; set; }
}

public class UIMonsterDetails : Window, IShowable<UMonsterDetailsContext>
{
    /// <summary>
    /// Set in Awake; a later instance replaces it.
    /// </summary>
    public static UIMonsterDetails Instance;

    [SerializeField] private ScreenManager m_screenManager;
    public GameObject BasePanel;

    public UIMonsterDetailsInfo Info;
    public UIMonsterDetailsSkills Skills;
    public UIMonsterDetailsGems Gems;

    public List<UIMonsterDetailTab> Tabs;

    [Header("Navigation")]
    [SerializeField] private PagingPopulator m_pagingPopulator;
    [Header("Colouring")] [SerializeField] private List<ElementalColouring> m_colouring;

    [Header("Badges")]
    public GameObject NewSkill;

    public GameObject NewPowerGem;
    [Header("NUF")]
    public TutorialStep m_levelUpStep;
    public TutorialObject m_levelUpButton;

    public TutorialStep  m_stepStartEvolution;
    public TutorialObject m_ownerStartEvolution;

    UMonsterDetailsContext m_context;
    Definitions.MonsterDefinition m_selectedDefinition;
    bool m_selectedPlayerMonster;

    [SerializeField] private UIMonsterDetailTab m_activeTab;
    private UIMonsterDetailTab m_gemTab;
    private bool m_showGemTab;
    PlayerState m_state;
    UIMonsterDetailsData m_details;
    /// <summary>
    /// Ensures the third-battle tutorial block is finished at most once per window instance.
    /// </summary>
    private bool m_leveledDuul = false;

    void PageChanged()
    {
        // With one item per screen, the first visible item index is the index of the monster to
        // show.
        int index = m_pagingPopulator.FirstItemIndex;
        UpdateView(m_context.Monsters[index]);
    }

    public UIMonsterDetailTab GetActiveTab
    {
        get
        {
            if (m_activeTab == null)
            {
                // Falls back to the first tab, so tabs querying this in their OnEnable get a
                // result even before Show has run.
                m_activeTab = m_activeTab = Tabs[0];
            }

            return m_activeTab;
        }
    }

    public void Show(UMonsterDetailsContext context)
    {
        m_context = context;

        // Gem tab visibility is decided once from the selected monster's owner and applies to
        // every monster paged to afterwards.
        m_showGemTab = context.Selected.Player == Player.Type.Human;

        // The index is found by Equals against the selected definition and drives both the
        // starting page and the first view.
        var contextMonsterInfo = m_context.Monsters.FindIndex(d => d.Monster.Equals(context.Selected));

        m_pagingPopulator.TotalItems = context.Monsters.Count;
        m_pagingPopulator.MaxItemsOnScreen = 1;
        // Pages are 1-based, so index 0 becomes page 1.
        m_pagingPopulator.CurrentPage = contextMonsterInfo + 1;
        m_pagingPopulator.Refresh();

        if (m_activeTab == null)
        {
            m_activeTab = Tabs[0];
        }

        // Tabs must hold at least three entries; the third is treated as the gem tab.
        m_gemTab = Tabs[2];

        BasePanel.SetActive(true);
        UpdateView(context.Monsters[contextMonsterInfo]);

        // The tutorial block is finished whenever this runs, but the level-up step starts only
        // while the selected monster is still level 1.
        if (NUF.ThirdBattle() && !m_leveledDuul)
        {
            // Remove overlay tutorial block as we have arrived at the duul level screen.
            SceneSingleton<TutorialView>.Instance.Finish();
            m_leveledDuul = true;
            
            if(context.Selected.Subtype.Level == 1)
            {
                TutorialManager.ExecuteStep(m_levelUpStep, m_levelUpButton);
            }
        }
        
        // Executed is set only when the step actually runs, so opening a non-base-tier monster
        // leaves it pending for a later Show.
        if (NUF.SeventhBattle() && NUF.FirstEvolutionReady() && !m_stepStartEvolution.Executed)
        {
            // Remove overlay tutorial block as we have arrived at the owner selection screen.
            SceneSingleton<TutorialView>.Instance.Finish();

            if(context.Selected.Type.Tier == Definitions.MonsterDefinition.Tier.Base)
            {
                TutorialManager.ExecuteStep(m_stepStartEvolution, m_ownerStartEvolution);
                m_stepStartEvolution.Executed = true;
            }
        }
    }

    #region MonoBehaviour

    void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void OnEnable()
    {
        m_pagingPopulator.PageChanged += PageChanged;

        Tabs.ForEach(tab => { tab.Clicked += ChangeTab; });

        // Cached so OnDisable unsubscribes from the same PlayerState it subscribed to.
        m_state = Singleton<PlayerState>.Instance;
        if (m_state)
        {
            m_state.Monsters.MonsterEvolved += OnMonsterEvolved;
        }
        
        Tabs.ForEach(tab => tab.Init());

        if (this.Skills)
        {
            this.Skills.Artefact.ArtefactChange.ScreenClosed += OnArtefactScreenClosed;
        }
    }

    void OnDisable()
    {
        m_pagingPopulator.PageChanged -= PageChanged;
        Tabs.ForEach(tab => { tab.Clicked -= ChangeTab; });

        if (m_state)
        {
            m_state.Monsters.MonsterEvolved -= OnMonsterEvolved;
        }

        if (this.Skills)
        {
            this.Skills.Artefact.ArtefactChange.ScreenClosed -= OnArtefactScreenClosed;
        }
    }

    #endregion MonoBehaviour

    #region Private Methods

    void UpdateView(UIMonsterDetailsData details)
    {
        // Stored for OnMonsterEvolved, which re-initialises panels from these details.
        m_details = details;
        m_selectedDefinition = details.Monster;
        // Keeps the context's selection in step with paging.
        m_context.Selected = details.Monster;
        m_selectedPlayerMonster = details.IsPlayerMonster;

        if (m_selectedPlayerMonster)
        {
            // Only player-owned monsters have their seen state recorded.
            Badges.MarkMonsterSeen(m_selectedDefinition);
        }
        UpdateBadges();

        Info.Init(details);
        Skills.Init(details);
        Gems.Init(details);
        
        if (m_showGemTab)
        {
            m_gemTab.gameObject.SetActive(true);
        }
        else
        {
            m_gemTab.gameObject.SetActive(false);
        }

        // Every colouring component follows the element of the monster on screen.
        m_colouring.ForEach(c => c.CurrentElement = details.Monster.Element.Identifier);
    }

    /// <summary>
    /// Re-initialises Skills and Gems from the details currently shown, then refreshes badges only
    /// for player monsters.
    /// </summary>
    void OnMonsterEvolved(Definitions.MonsterDefinition definition)
    {
        Skills.Init(m_details);
        Gems.Init(m_details);
        
        if (m_selectedPlayerMonster)
        {
            UpdateBadges();
        }
    }

    private void UpdateBadges()
    {
        // Skill lists are rebuilt first so the loops below read current active, passive and board
        // skills; their identifiers are also logged.
        Definitions.MonstersDatabase.Instance.ConstructMonsterSkills(m_selectedDefinition, false);
        m_selectedDefinition.ActiveSkillDefinitions.ForEach(s => MM.Log.Info("active: {0}", s.Identifier));
        m_selectedDefinition.PassiveSkillDefinitions.ForEach(s => MM.Log.Info("passive: {0}", s.Identifier));

        bool newSkillVisible = false;
        // An unseen active or passive skill, or any new artefact, lights the skill badge; the
        // badge is decided before marking takes effect, so on the Skills tab it still shows this
        // pass while the skills are recorded as seen for the next one.
        if (m_details.IsPlayerMonster)
        {
            // Active skills.
            foreach (var definition in m_selectedDefinition.ActiveSkillDefinitions)
            {
                if (!Badges.HasSeen(m_selectedDefinition, definition.Identifier))
                {
                    newSkillVisible = true;
                }

                if (m_activeTab.Tab == UIMonsterDetailTab.TabDetail.Skills)
                {
                    Badges.MarkSeen(m_selectedDefinition, definition.Identifier);
                }
            }

            // Passive skills.
            foreach (var definition in m_selectedDefinition.PassiveSkillDefinitions)
            {
                if (!Badges.HasSeen(m_selectedDefinition, definition.Identifier))
                {
                    newSkillVisible = true;
                }

                if (m_activeTab.Tab == UIMonsterDetailTab.TabDetail.Skills)
                {
                    Badges.MarkSeen(m_selectedDefinition, definition.Identifier);
                }
            }

            if (Badges.GetAnyNewArtefacts())
            {
                newSkillVisible = true;
            }
        }

        NewSkill.SetActive(newSkillVisible);

        bool newGemVisible = false;
        if (m_details.IsPlayerMonster)
        {
            // Same pattern for board skills and the gem badge, with marking only while the Gems
            // tab is active.
            foreach (var definition in m_selectedDefinition.BoardSkillDefinitions)
            {
                if (!Badges.HasSeen(m_selectedDefinition, definition.Identifier))
                {
                    newGemVisible = true;
                }

                if (m_activeTab.Tab == UIMonsterDetailTab.TabDetail.Gems)
                {
                    Badges.MarkSeen(m_selectedDefinition, definition.Identifier);
                }
            }
        }

        NewPowerGem.SetActive(newGemVisible);
    }

    void ChangeTab(UIMonsterDetailTab tab)
    {
        if (m_activeTab != null)
        {
            m_activeTab.ToggleActive(false);
        }
        // Runs while m_activeTab still refers to the tab being left, so the marking inside follows
        // that tab; the chosen tab's items are marked by the panel MarkSeen calls below.
        UpdateBadges();

        if (m_selectedPlayerMonster)
        {
            if (tab.Tab == UIMonsterDetailTab.TabDetail.Skills)
            {
                this.Skills.MarkSeen();
            }
            if (tab.Tab == UIMonsterDetailTab.TabDetail.Gems)
            {
                Gems.MarkSeen();
            }
		}
        tab.ToggleActive(true);

        // Exactly one panel is shown, the one matching the tab's kind.
        Info.gameObject.SetActive(tab.Tab == UIMonsterDetailTab.TabDetail.Info);
        Skills.gameObject.SetActive(tab.Tab == UIMonsterDetailTab.TabDetail.Skills);
        Gems.gameObject.SetActive(tab.Tab == UIMonsterDetailTab.TabDetail.Gems);

        m_activeTab = tab;
    }

    #endregion Private Methods

    #region Event Methods

    public void UIOnClose()
    {
        // Resets to the first tab so the window reopens on it.
        if (m_activeTab != Tabs[0])
        {
            ChangeTab(Tabs[0]);
        }

        m_selectedDefinition = null;
        BasePanel.SetActive(false);
        // Hands navigation back to the window flow once the panel is hidden.
        WindowFlow.Trigger("Back");
    }

    public void OnShareClicked()
    {
        // Passes the currently shown monster definition to the screenshot sharing flow.
        WindowFlow.Trigger<Definitions.MonsterDefinition>("ShareScreenshot", m_selectedDefinition);
    }

    private void OnArtefactScreenClosed()
    {
        // Artefacts count toward the skill badge, so both the window badge and the artefact badge
        // are refreshed.
        this.UpdateBadges();
        this.Skills.Artefact.UpdateBadge();
    }

    #endregion Event Methods
}
