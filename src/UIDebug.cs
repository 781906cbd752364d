/*
 * Debug screen for building a battle from chosen monsters and a board layout. After the monster
 * factory loads and the online service is ready, Start restores tier and level, fills both
 * dropdowns and builds a grid with one portrait per monster description. Clicking a grid portrait
 * adds a fresh copy to the side named by the toggle, and selected portraits and monster
 * definitions are added and removed in pairs. UIPlay starts a battle from the selected layout and
 * both monster lists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using Definitions;
using MM;
using MM.Online;
using System;

/// <summary>
/// A bunch of controls to help you configure boards before a fight
/// </summary>
public class UIDebug : Window
{
    public static BoardLayout AutoPlayLayout;
    const string LOADOUTS_PATH = "Assets/Data/Board/loadouts/";
    /// <summary>
    /// PlayerPrefs keys: the two selection ids also key the dropdowns' saved choices, and the tier
    /// and level keys hold the last grid settings.
    /// </summary>
    const string SELECTION_LOADOUTS_ID = "SELECTION_LOADOUTS_ID";
    const string SELECTION_LAYOUTS_ID = "SELECTION_LAYOUTS_ID";
    const string SELECTION_TIER_ID = "SELECTION_TIER_ID";
    const string SELECTION_LEVEL_ID = "SELECTION_LEVEL_ID";

    UIDropdownFiles<BoardLayout> m_layouts = new UIDropdownFiles<BoardLayout>();
    UIDropdownFiles<DebugLoadout> m_loadouts = new UIDropdownFiles<DebugLoadout>();



    /// <summary>
    /// Reads the layout name that UIPlay saves through the layout dropdown under the same key;
    /// empty when nothing was saved.
    /// </summary>
    public static string LastLayoutSelection
    {
        get
        {
            return PlayerPrefs.GetString(SELECTION_LAYOUTS_ID);
        }
    }

    [Header("Refs")]
    public GridLayoutGroup Grid;
    public MonsterPortrait PrefabPortrait;
    /// <summary>
    /// Grid portraits, one per monster description in grid order; UIAddRandom picks from these.
    /// </summary>
    List<MonsterPortrait> m_portraits = new List<MonsterPortrait>();
    /// <summary>
    /// Entry i of each side's list sits in slot i and pairs with entry i of that side's monster
    /// list.
    /// </summary>
    List<MonsterPortrait> m_playerSelectedPortraits = new List<MonsterPortrait>();
    List<MonsterPortrait> m_opponentSelectedPortraits = new List<MonsterPortrait>();
    List<MonsterDefinition> m_gridDefinitions;
    public List<MonsterDefinition> m_playerMonsters;
    public List<MonsterDefinition> m_opponentMonsters;

    public InputField Tier;
    public InputField Level;
    public List<GameObject> PlayerSlots;
    public List<GameObject> OpponentSlots;
    public Dropdown DropdownLayouts;
    public Dropdown DropdownLoadouts;
    public Toggle TogglePlayer;
    public Toggle ToggleOpp;


    /// <summary>
    /// User input
    /// </summary>
    bool m_addingToPlayer = false;
    BoardLayout m_boardAsset;

    public InputField NewLoadoutText;
    public GameObject NewLoadoutPanel;

    public BoardLayout RandomLayout;
    DebugLoadout m_copy;

    protected void Awake()
    {
        m_manager = SceneSingleton<WindowManager>.Instance;
        if (m_manager != null)
        {
            m_manager.Register(this);
        }
        // Reloaded here so the loadout list is current before Start fills the dropdown from it.
        LoadoutsDatabase.Instance.Reload();



        NewLoadoutPanel.SetActive(false);

        m_playerMonsters = new List<MonsterDefinition>();
        m_opponentMonsters = new List<MonsterDefinition>();

        // Subscribed in Awake; entering the state named Debug shows this window.
        WindowFlow.StateEntered += OnStateEntered;
    }

    private void OnStateEntered(State state)
    {
        Log.DebugYellow("OnStateEntered");
        Log.DebugYellow("state: {0}", state);
        if (state.Name == "Debug")
        {
            ShowWindow("Debug");
        }
    }

    IEnumerator Start()
    {
        // The grid is built from the factory's monster data, so loading must finish before
        // LoadGrid.
        yield return StartCoroutine(Singleton<MonsterFactory>.Instance.Load());

        //wait online service
        yield return new WaitUntil(() => OnlineServiceManager.Instance.Ready);


        // Stored values below 1, including the 0 returned when nothing was saved, become 1.
        Tier.text = Mathf.Max(PlayerPrefs.GetInt(SELECTION_TIER_ID), 1).ToString();
        Level.text = Mathf.Max(PlayerPrefs.GetInt(SELECTION_LEVEL_ID), 1).ToString();

        InitDropDowns();

        LoadGrid();

        StartCoroutine(PlayFromBoardLayoutTool());

        SceneSingleton<BootLoader>.Instance.Loaded();
    }

    IEnumerator PlayFromBoardLayoutTool()
    {
        yield return null;
    }

    void InitDropDowns()
    {
        // Each dropdown gets a leading Select entry and reselects the name saved under its key if
        // that name is still listed.
        m_loadouts.Init(SELECTION_LOADOUTS_ID, DropdownLoadouts, LoadoutsDatabase.Instance.All, "Select");
        m_layouts.Init(SELECTION_LAYOUTS_ID, DropdownLayouts, BoardLayoutsDatabase.Instance.All, "Select");
    }

    private void OnEnable()
    {
        // Attached on enable and detached on disable, so dropdown changes reach this window only
        // while it is enabled.
        m_loadouts.OnChanged += OnLoadoutChanged;
        m_layouts.OnChanged += OnLayoutsChanged;
    }

    void OnDisable()
    {
        m_loadouts.OnChanged -= OnLoadoutChanged;
        m_layouts.OnChanged -= OnLayoutsChanged;
    }



    /// <summary>
    /// LoadGrid runs first because it clamps and rewrites the fields, so a typed tier of 9 is saved
    /// as 7.
    /// </summary>
    public void UITierLevelChanged()
    {
        LoadGrid();
        PlayerPrefs.SetInt(SELECTION_TIER_ID, Convert.ToInt32(Tier.text));
        PlayerPrefs.SetInt(SELECTION_LEVEL_ID, Convert.ToInt32(Level.text));
    }

    void LoadGrid()
    {
        // The grid is rebuilt from scratch: both lists start empty and the old portrait objects
        // are destroyed.
        m_gridDefinitions = new List<MonsterDefinition>();
        m_portraits.Clear();
        Grid.gameObject.DestroyChildren();
        int tierSource = Convert.ToInt32(Tier.text);
        int level = Convert.ToInt32(Level.text);

        // Tier stays in 1 to 7 and level in 1 to 99, so a typed level of 150 shows and is used as
        // 99; text that is not a whole number makes Convert.ToInt32 throw above.
        tierSource = Mathf.Clamp(tierSource, 1, 7);
        level = Mathf.Clamp(level, 1, 99);

        Tier.text = tierSource.ToString();
        Level.text = level.ToString();

        foreach (MonsterDescription descr in Singleton<MonsterFactory>.Instance.MonstersData.MonsterDescriptions)
        {
            MonsterDefinition def = MonsterFactory.CreateMonsterDefinition(
                descr.Identifier,
                tierSource,
                shards: 0,
                level: level
            );

            
            // Grid definitions are all marked Opponent; OnMonsterAdd builds a separate definition
            // carrying the chosen side.
            def.Player = Player.Type.Opponent;
            m_gridDefinitions.Add(def);
            m_portraits.Add(CreatePortrait(Grid.gameObject, def, OnMonsterAdd, OnMonsterGridHeld));
        }

    }

    void OnMonsterGridHeld(MonsterPortrait portrait)
    {
        // try get missing monster
        if (portrait.Monster.Type.Tier == 0)
        {
            return;
        }

        // The details view gets the held monster as its selection plus every grid definition to
        // step through.
        UMonsterDetailsContext monsterDetailsContext = new UMonsterDetailsContext();
        monsterDetailsContext.Selected = portrait.Monster;
        monsterDetailsContext.Monsters = new List<UIMonsterDetailsData>();
        foreach (MonsterDefinition monster in m_gridDefinitions)
        {
            monsterDetailsContext.Monsters.Add(new UIMonsterDetailsData(monster, false, true, false, false));
        }
        WindowFlow.Trigger("MonsterDetails", monsterDetailsContext);
    }

    void OnLoadoutChanged(DebugLoadout asset)
    {
        // Instantiate makes a working copy, so changes to m_copy do not reach the loadout asset.
        m_copy = Instantiate(asset);

        if (m_copy.Layout != null)
        {
            // A layout name not in the dropdown leaves the current layout selection unchanged.
            m_layouts.SetSelection(m_copy.Layout.name);
        }

        // Each selected monster leaves through its remove handler, so its portrait goes with it.
        new List<MonsterPortrait>(m_playerSelectedPortraits).ForEach(OnPlayerMonsterRemove);
        ClearAndLoad(m_opponentSelectedPortraits, Player.Type.Human, m_copy.OpponentMonsters, OnOpponentMonsterRemove);
        new List<MonsterPortrait>(m_opponentSelectedPortraits).ForEach(OnOpponentMonsterRemove);
        ClearAndLoad(m_playerSelectedPortraits, Player.Type.Opponent, m_copy.PlayerMonsters, OnPlayerMonsterRemove);
    }
    void OnLayoutsChanged(BoardLayout asset)
    {
        m_boardAsset = asset;
    }

    void ClearAndLoad(List<MonsterPortrait> portraits, Player.Type playerType, List<MonsterLoadout> loadoutMonsters, Action<MonsterPortrait> clickHandler)
    {
        List<MonsterDefinition> all = new List<MonsterDefinition>();

        //load
        foreach (MonsterLoadout m in loadoutMonsters)
        {
            // Each loadout entry becomes a definition with its tier, level, skill preference and
            // artefact.
            MonsterDefinition def = MonsterFactory.CreateMonsterDefinition(
                 m.Identifier,
                 m.Tier,
                 shards: 0,
                 level: m.Level
             );

            def.Player = playerType;
            def.SkillPreference = m.SkillPreference;
            def.Artefact = MonstersDatabase.Instance.GetArtefact(m.ArtefactId);

            all.Add(def);
        }

        SyncSelectedMonsters();
    }

    public void UITogglePlayer(bool value)
    {
        m_addingToPlayer = value;
    }

    MonsterPortrait CreatePortrait(GameObject parent, MonsterDefinition definition, Action<MonsterPortrait> clickHandler, Action<MonsterPortrait> holdHandler)
    {
        MonsterPortrait portrait = Instantiate<MonsterPortrait>(PrefabPortrait);
        portrait.Monster = definition;
        portrait.Clicked += clickHandler;
        portrait.InformationClicked += holdHandler;
        // Without a parent the portrait stays at the scene root until SyncSelectedMonsters moves
        // it into a slot.
        if (parent)
        {
            portrait.transform.SetParent(parent.transform, false);
        }

        return portrait;
    }

    void OnMonsterAdd(MonsterPortrait portrait)
    {
        // Built anew from the grid portrait's identifier, tier and level, so each selection is an
        // object apart from the grid's definition.
        MonsterDefinition definition = MonsterFactory.CreateMonsterDefinition(
                portrait.Monster.MonsterIdentifier,
                portrait.Monster.Type.Tier,
                shards: 0,
                level: portrait.Monster.Subtype.Level
                );

        definition.Player = m_addingToPlayer ? Player.Type.Human : Player.Type.Opponent;

        if (m_addingToPlayer)
        {
            if (!m_playerMonsters.Contains(portrait.Monster))
            {
                MonsterPortrait portraitCopy = CreatePortrait(null, definition, OnPlayerMonsterRemove, OnMonsterHeld);
                m_playerSelectedPortraits.Add(portraitCopy);
                m_playerMonsters.Add(definition);
            }
        }
        else
        {
            if (!m_opponentMonsters.Contains(portrait.Monster))
            {
                MonsterPortrait portraitCopy = CreatePortrait(null, definition, OnOpponentMonsterRemove, OnMonsterHeld);
                m_opponentSelectedPortraits.Add(portraitCopy);
                m_opponentMonsters.Add(definition);
            }
        }

        SyncSelectedMonsters();
    }

    void OnMonsterHeld(MonsterPortrait portrait)
    {
        // The side is found by looking in the player list; anything not there is treated as an
        // opponent.
        bool player = m_playerMonsters.Contains(portrait.Monster);
        List<MonsterDefinition> monsters = player ? m_playerMonsters : m_opponentMonsters;

        UMonsterDetailsContext monsterDetailsContext = new UMonsterDetailsContext();
        monsterDetailsContext.Selected = portrait.Monster;
        monsterDetailsContext.Monsters = new List<UIMonsterDetailsData>();
        foreach (MonsterDefinition monster in monsters)
        {
            monsterDetailsContext.Monsters.Add(new UIMonsterDetailsData(monster, false, true, true, false));
        }
        WindowFlow.Trigger("MonsterDetails", monsterDetailsContext);
    }

    void OnPlayerMonsterRemove(MonsterPortrait portrait)
    {
        // Acts only while the monster is still listed, so a second call for the same portrait does
        // nothing.
        if (m_playerMonsters.Contains(portrait.Monster))
        {
            m_playerMonsters.Remove(portrait.Monster);
            Destroy(portrait.gameObject);
            m_playerSelectedPortraits.Remove(portrait);
            SyncSelectedMonsters();
        }
    }
    void OnOpponentMonsterRemove(MonsterPortrait portrait)
    {
        if (m_opponentMonsters.Contains(portrait.Monster))
        {
            m_opponentMonsters.Remove(portrait.Monster);
            Destroy(portrait.gameObject);
            m_opponentSelectedPortraits.Remove(portrait);
            SyncSelectedMonsters();
        }
    }

    void SyncSelectedMonsters()
    {
        // Exactly 4 player monsters turn the opponent toggle on, and exactly 3 opponents turn the
        // player toggle on.
        if (m_playerMonsters.Count == 4)
        {
            ToggleOpp.isOn = true;
        }

        if (m_opponentMonsters.Count == 3)
        {
            TogglePlayer.isOn = true;
        }

        // Portrait i goes into slot i, so after a removal the rest shift down one slot; this needs
        // the paired lists to match in length and enough slots.
        for (int i = 0; i < m_playerMonsters.Count; i++)
        {
            MonsterPortrait m = m_playerSelectedPortraits[i];
            m.transform.SetParent(PlayerSlots[i].transform, false);
        }

        for (int i = 0; i < m_opponentMonsters.Count; i++)
        {
            MonsterPortrait m = m_opponentSelectedPortraits[i];
            m.transform.SetParent(OpponentSlots[i].transform, false);
        }
    }

    void SaveToLoadout()
    {
    }


    public void UIAddRandom()
    {
        m_layouts.SetSelection(RandomLayout.name);

        // Emptied through the remove handlers so portraits are destroyed and the paired lists
        // shrink together.
        while (m_opponentSelectedPortraits.Count > 0)
        {
            OnOpponentMonsterRemove(m_opponentSelectedPortraits[0]);
        }

        while (m_playerSelectedPortraits.Count > 0)
        {
            OnPlayerMonsterRemove(m_playerSelectedPortraits[0]);
        }

        // Integer Random.Range excludes its maximum, so from runs 0 to Count - 1; OnMonsterAdd
        // puts each pick on whichever side m_addingToPlayer names.
        while (m_playerSelectedPortraits.Count < 3)
        {
            int from = UnityEngine.Random.Range(0, m_portraits.Count);
            OnMonsterAdd(m_portraits[from]);
        }
        while (m_opponentSelectedPortraits.Count < 3)
        {
            int from = UnityEngine.Random.Range(0, m_portraits.Count);
            OnMonsterAdd(m_portraits[from]);
        }
    }

    public void UIPlay()
    {
        // Playing needs a real layout entry, not the placeholder, and at least one monster on each
        // side.
        if (m_layouts.IsValid() == false)
        {
            Log.DebugYellow("Choose a layout!");
            return;
        }

        if (m_opponentSelectedPortraits.Count <= 0 || m_playerSelectedPortraits.Count <= 0)
        {
            Log.DebugYellow("Choose monsters!");
            return;
        }

        // Saved first, so LastLayoutSelection and the next Init return this layout.
        m_layouts.SaveLastSelection();

        string layout = m_layouts.GetSelectedText();

        m_opponentMonsters[0].BossMonster = true;

        // The layout goes in as its dropdown text, which is the asset name.
        DebugBattle debugBattle = new DebugBattle(
            layout,
            m_playerMonsters,
            m_opponentMonsters
        );

        BattleContext context = Singleton<BattleContext>.Instance;
        context.SetupBattle(debugBattle);
        context.StartBattle();

        Log.DebugYellow("UIPlay");
    }
    public void UINew()
    {
        NewLoadoutText.text = string.Empty;
        NewLoadoutPanel.SetActive(true);
    }

    public void UICreateLoadout()
    {

    }

    public void UISave()
    {
        SaveToLoadout();
    }

}
