/*
 * Keeps a monster grid in step with the screen size and the player's monster list. Each refresh is
 * a coroutine that waits for the end of the frame, re-lays out the grid, hands the resulting slots
 * to the populator and repopulates the context with every player monster. Refreshes start on
 * enable, on any screen size change and on any of four monster events. The event subscriptions
 * live only between OnEnable and OnDisable, and swipe paging is on only while the window has
 * focus.
 */
using System.Collections;
using Definitions;
using MelriLor;
using MelriLor.Core;
using UnityEngine;
// ReSharper disable once CheckNamespace

public class MonsterCollection : WindowScene
{
    [SerializeField]
    private GridResizer             GridResizer;
    
    [SerializeField]
    private NewMonsterSelectContext m_context;

    [SerializeField]
    private NewMonsterSelectPopulator m_populator;
    
    [SerializeField]
    private TutorialStepSelectAttacker m_pressHoldOnHain;
    
    [SerializeField]
    private Transform m_gridContainer;

    [SerializeField]
    private SwipePaging m_swipePaging;
    
    private PlayerState m_state;

    private float m_initialWidth;

    private float m_initialHeight;
    
    // Control handling the grid layout changes and window orientation changes
    private void Update()
    {
        // Polls the size every frame: rotating from 1080x1920 to 1920x1080 fails both checks,
        // starts one refresh and stores the new size, so no further refresh runs until the size
        // changes again.
        if (Screen.width != m_initialWidth || Screen.height != m_initialHeight)
        {
            StartCoroutine(RefreshGrid());
            m_initialWidth  = Screen.width;
            m_initialHeight = Screen.height;
        }
    }

    private IEnumerator RefreshGrid()
    {
        // The resize runs after the current frame has rendered, not in the frame that asked for
        // it.
        yield return new WaitForEndOfFrame();
        // Order matters: the resizer builds the slots, the populator receives them, then the
        // monster list is set before everything is populated.
        GridResizer.Init();
        m_populator.SetPortraitHolders(GridResizer.Slots);
        m_context.SetMonsters(PlayerState.Instance.Monsters, true);
        m_context.PopulateAll();
        // The evolve tutorial step is started only when both tutorial conditions hold, and again
        // on every refresh where they do.
        if (NUF.SeventhBattle() && NUF.FirstEvolutionReady())
        {
            TutorialManager.ExecuteStepEvolveMonster(m_gridContainer, m_pressHoldOnHain, "DJINN_DAMAGE_FIRE_WARRIOR");
        }
    }

    private void Awake()
    {
        // Seeding the stored size stops Update from refreshing on the first frame; OnEnable starts
        // the first refresh.
        m_initialWidth  = Screen.width;
        m_initialHeight = Screen.height;
    }

    private void OnEnable()
    {
        m_state = PlayerState.Instance;
        if (m_state)
        {
            // All four events share one handler, which refreshes the whole grid whichever
            // definition changed.
            m_state.Monsters.MonsterEvolved             += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterSummoned            += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTraining            += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTrainingFinished    += OnMonsterDefinitionUpdated;
        }
        
        StartCoroutine(RefreshGrid());
    }

    private void OnDisable()
    {
        // Uses the instance stored in OnEnable, so the handlers are removed from the same object
        // they were added to.
        if (m_state)
        {
            m_state.Monsters.MonsterEvolved             -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterSummoned            -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTraining            -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTrainingFinished    -= OnMonsterDefinitionUpdated;
        }
        
        m_context.Reset();
    }

    public override void OnFocusGained()
    {
        base.OnFocusGained();
        m_swipePaging.enabled = true;
    }

    public override void OnFocusLost()
    {
        base.OnFocusLost();
        m_swipePaging.enabled = false;
    }

    #region Monster Event Handlers
    private void OnMonsterDefinitionUpdated(MonsterDefinition definition)
    {
        StartCoroutine(RefreshGrid());
    }
    #endregion
}
