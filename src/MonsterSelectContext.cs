/*
 * Runs the lineup screen before a battle: it keeps two selection lists, one for the player's own
 * monsters and one for helpers, routes each added or removed portrait by helper type, and shows or
 * hides the next and battle buttons for the current step. The boost screen can lock selection
 * through a static event and raise a boost level that gives every lineup monster matching passive
 * skills. Commit copies the lineup into the shared BattleContext and starts the battle; on one
 * tutorial battle a name must be entered first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using MelriLor.Core;
using Definitions;


public class MonsterSelectContext : MonoBehaviour
{

    [Header("Monster Select Fields")]
    
    [SerializeField]
    UberButton m_nextButton;
    [SerializeField]
    UberButton m_backButton;
    [SerializeField]
    UberButton m_battleButton;
    [SerializeField]
    WindowScene m_windowScene;


    [SerializeField]
    NewMonsterSelectContext m_playerMonstersContext;
    [SerializeField]
    NewMonsterSelectContext m_helperMonstersContext; 

    [Header("NUF")]

    [SerializeField]
    TutorialStep m_identity;

    MonsterFilterData m_filterData;

    /// <summary>
    /// Read from MonsterFilterSorter on first access and cached for the life of this component.
    /// </summary>
    public MonsterFilterData FilterData { get { if(m_filterData == null) { m_filterData = Singleton<MonsterFilterSorter>.Instance.StoredData; } return m_filterData; } }

    /// <summary>
    /// Screen steps switched on by UpdateNextButton and UpdateSlots; UpdateSlots changes nothing
    /// for None.
    /// </summary>
    public enum State
    {
        None,
        Player,
        Helper,
        Boost,
    }
    State m_currentState;
    public State CurrentState {
        get {
            return m_currentState;
        }
        set {
            m_currentState = value;
        }
    }

    public int BoostLevel { get; set; }

    /// <summary>
    /// Set by the boost screen's lock event; while true AddMonster and RemoveMonster refuse and
    /// both lineups are selection-locked.
    /// </summary>
    bool m_boostLock = false;


    /// <summary>
    /// Each subscription here is undone in OnDisable. The player lineup is reloaded from
    /// PlayerState on every enable and the step resets to Player.
    /// </summary>
    void OnEnable()
    {
        m_playerMonstersContext.OnMonsterAdded += MonstersChanged;
        m_playerMonstersContext.OnMonsterRemoved += MonstersChanged;
        m_helperMonstersContext.OnMonsterAdded += MonstersChanged;
        m_helperMonstersContext.OnMonsterRemoved += MonstersChanged;

        m_nextButton.Button.onClick.AddListener( NextButtonPressed );
        m_backButton.Button.onClick.AddListener( BackButtonPressed );
        m_battleButton.Button.onClick.AddListener( BattleButtonPressed );

        BoostMonstersScreen.MonstersBoostLock += OnMonstersBoostLock;

        m_playerMonstersContext.SetMonsters(Singleton<PlayerState>.Instance.Monsters, true);
        m_playerMonstersContext.PopulateAll();

        m_currentState = State.Player;
    }

    void OnDisable()
    {
        m_playerMonstersContext.OnMonsterAdded -= MonstersChanged;
        m_playerMonstersContext.OnMonsterRemoved -= MonstersChanged;
        m_helperMonstersContext.OnMonsterAdded -= MonstersChanged;
        m_helperMonstersContext.OnMonsterRemoved -= MonstersChanged;

        m_nextButton.Button.onClick.RemoveListener( NextButtonPressed );
        m_backButton.Button.onClick.RemoveListener( BackButtonPressed );
        m_battleButton.Button.onClick.RemoveListener( BattleButtonPressed );

        BoostMonstersScreen.MonstersBoostLock -= OnMonstersBoostLock;

        m_playerMonstersContext.Reset();
        m_helperMonstersContext.Reset();
    }

    /// <summary>
    /// Player picks come before helper picks in the returned new list.
    /// </summary>
    public List<MonsterDefinition> GetSelectedMonsters()
    {
        List<MonsterDefinition> allMonstersInLineup = new List<MonsterDefinition>();
        allMonstersInLineup.AddRange( m_playerMonstersContext.SelectedMonsters );
        allMonstersInLineup.AddRange( m_helperMonstersContext.SelectedMonsters );

        return allMonstersInLineup;
    }

    public void MonstersChanged(MonsterDefinition def)
    {
        UpdateNextButton();
    }

    void OnMonstersBoostLock(bool boostLock)
	{
		m_boostLock = boostLock;
        m_helperMonstersContext.SelectionLocked = boostLock;
        m_playerMonstersContext.SelectionLocked = boostLock;
	}


    /// <summary>
    /// Each call raises BoostLevel by one and replaces, not adds to, every lineup monster's boost
    /// passives with the four for the new level. Example: from level 1 a call sets level 2 and
    /// looks up BOOST_DAMAGE_LEVEL_2, BOOST_CRIT_LEVEL_2, BOOST_ARMOUR_LEVEL_2 and
    /// BOOST_MAX_HEALTH_LEVEL_2.
    /// </summary>
    public void BoostIncrease()
    {
        BoostLevel++;

        var playerMonsters = m_playerMonstersContext.SelectedMonsters;
        var helperMonsters = m_helperMonstersContext.SelectedMonsters;

        var allMonstersInLineup = new List<MonsterDefinition>();
        allMonstersInLineup.AddRange(playerMonsters);
        allMonstersInLineup.AddRange(helperMonsters);

        for(int i = 0; i < allMonstersInLineup.Count; ++i)
        {
            var monster = allMonstersInLineup[i];
            monster.PassiveBoostSkillDefinitions.Clear();
            
            var boostDamageIDString = string.Format("BOOST_DAMAGE_LEVEL_{0}", BoostLevel);
            var boostDamagePassive = MonstersDatabase.Instance.GetPassiveSkill(boostDamageIDString);

            var boostCritIDString = string.Format("BOOST_CRIT_LEVEL_{0}", BoostLevel);
            var boostCritPassive = MonstersDatabase.Instance.GetPassiveSkill(boostCritIDString);

            var boostArmourIDString = string.Format("BOOST_ARMOUR_LEVEL_{0}", BoostLevel);
            var boostArmourPassive = MonstersDatabase.Instance.GetPassiveSkill(boostArmourIDString);

            var boostHealthIDString = string.Format("BOOST_MAX_HEALTH_LEVEL_{0}", BoostLevel);
            var boostHealthPassive = MonstersDatabase.Instance.GetPassiveSkill(boostHealthIDString);
            
            monster.PassiveBoostSkillDefinitions.Add(boostDamagePassive);
            monster.PassiveBoostSkillDefinitions.Add(boostCritPassive);
            monster.PassiveBoostSkillDefinitions.Add(boostArmourPassive);
            monster.PassiveBoostSkillDefinitions.Add(boostHealthPassive);
        }
    }

    /// <summary>
    /// On the fifth tutorial battle with no alias yet, the tutorial step runs and WaitNufAndGo
    /// commits after a name is entered; otherwise it commits at once.
    /// </summary>
    public void BattleButtonPressed() {
        if (NUF.FifthBattle() && !NameEntry.HasAliasBeenEntered()) {
            TutorialManager.ExecuteStep(m_identity, null);
            StartCoroutine(WaitNufAndGo());
        } else { 
            Commit();
        }
    }

    public void Commit()
    {
        m_battleButton.ShowLoading();

        // Registered before starting so a failed start can hide the spinner.
        Singleton<BattleContext>.Instance.OnStartBattleFailed = () => {
            m_battleButton.HideLoading();
        };

        var battleContext = Singleton<BattleContext>.Instance;
        battleContext.PlayerMonsterDefinitions.Clear();
        // Player picks go in first; helpers are appended only after new-monster flags are cleared.
        battleContext.PlayerMonsterDefinitions.AddRange( SelectedMonsters() );



        // Ends as the last helper's type, or None when there are no helpers; with helpers of types
        // A then B it is B.
        battleContext.HelperMonsterType = HelperType.None;
        List<MonsterDefinition> helperMonsters = m_helperMonstersContext.SelectedMonsters;
        for (int i = 0; i < helperMonsters.Count; ++i) {
            battleContext.HelperMonsterType = helperMonsters[i].HelperType;
        }
        // BASICALLY, MARK "NEW" MONSTERS AS SEEN HERE!
        m_playerMonstersContext.MarkNewMonstersAsSeen();
        m_helperMonstersContext.MarkNewMonstersAsSeen();

        battleContext.PlayerMonsterDefinitions.AddRange( helperMonsters );

        battleContext.StartBattle();
    }

    /// <summary>
    /// Required picks are 1 by default, 2 on the second tutorial battle and 3 on the third to
    /// fifth. In the Player step the count includes helpers. Example: outside the tutorial, with
    /// helpers enabled and 2 picks, next is visible since 2 ≥ 1 but is not highlighted since 2 &lt;
    /// 3.
    /// </summary>
    public void UpdateNextButton()
    {
        int requiredMonstersFreeMonsters = 1;
        int requiredMonsters = 3;
        if( NUF.SecondBattle() )
        {
            requiredMonstersFreeMonsters = 2;
        }
        else if( NUF.ThirdBattle() || NUF.FourthBattle() || NUF.FifthBattle() )
        {
            requiredMonstersFreeMonsters = 3;
        }

        bool playerHasEnough = false;

        switch(m_currentState)
        {
            case State.Player:
            {
               

                bool helperEnabled = NUF.HelperEnabled();
                bool playerMonstersFull = SelectedMonstersCount() >= requiredMonstersFreeMonsters;
                playerHasEnough = SelectedMonstersCount() >= requiredMonsters;

                m_nextButton.gameObject.SetActive( helperEnabled && playerMonstersFull );
                m_battleButton.gameObject.SetActive( !helperEnabled && playerMonstersFull);


                break;
            }
            case State.Helper:
            {
                

                bool boostEnabled = NUF.BoostEnabled();
                // One helper is enough; next leads on when boost is enabled, otherwise battle is
                // offered directly.
                bool hasEnough = SelectedHelperMonsters().Count > 0;

                m_nextButton.gameObject.SetActive( boostEnabled && hasEnough );
                playerHasEnough = hasEnough;
                m_battleButton.gameObject.SetActive( !boostEnabled && hasEnough );

                break;
            }
            case State.Boost:
            {
                // Don't want to change on boost screen
                m_nextButton.gameObject.SetActive(false);
                m_battleButton.gameObject.SetActive(true);
                break;
            }
        }

        // Highlights next when enough are chosen; otherwise only a CTP state drops to Normal,
        // leaving other states alone. Boost and None never set playerHasEnough, so they always
        // drop a CTP.
        if ( playerHasEnough )
        {
            m_nextButton.ButtonState = ButtonType.CTP;
        }
        else if ( m_nextButton.ButtonState == ButtonType.CTP )
        {
            m_nextButton.ButtonState = ButtonType.Normal;
        }
    }

    /// <summary>
    /// Shows only the current step's slots, and the boost step hides both sets; filled slots ignore
    /// this.
    /// </summary>
    public void UpdateSlots()
    {
        switch(m_currentState)
        {
            case State.Player:
            {  
                m_helperMonstersContext.LineUpSlots.ForEach(x => x.SetActive(false));
                m_playerMonstersContext.LineUpSlots.ForEach(x => x.SetActive(true));
                break;
            }
            case State.Helper:
            {           
                m_helperMonstersContext.LineUpSlots.ForEach(x => x.SetActive(true));
                m_playerMonstersContext.LineUpSlots.ForEach(x => x.SetActive(false));
                break;
            }
            case State.Boost:
            {                // Don't want to change on boost screen
                m_helperMonstersContext.LineUpSlots.ForEach(x => x.SetActive(false));
                m_playerMonstersContext.LineUpSlots.ForEach(x => x.SetActive(false));
                break;
            }
        }
    }

    /// <summary>
    /// Next stays hidden until UpdateNextButton runs again.
    /// </summary>
    public void NextButtonPressed()
    {
        m_windowScene.Trigger("Next");
        m_nextButton.gameObject.SetActive(false);
    }


    public void BackButtonPressed()
    {
        m_windowScene.Trigger("Back");

        m_nextButton.gameObject.SetActive(false);
    }

    public List<MonsterDefinition> AllSelectedMonsters()
    {
        // Capacity preset to the combined count; contents match GetSelectedMonsters.
        List<MonsterDefinition> allMonstersInLineup = new List<MonsterDefinition>(SelectedMonstersCount());
        allMonstersInLineup.AddRange( m_playerMonstersContext.SelectedMonsters );
        allMonstersInLineup.AddRange( m_helperMonstersContext.SelectedMonsters );

        return allMonstersInLineup;
    }

    public int SelectedMonstersCount()
    {
        int playerMonsterCount = m_playerMonstersContext.SelectedMonsters.Count;
        int helperMonsterCount = m_helperMonstersContext.SelectedMonsters.Count;

        return playerMonsterCount + helperMonsterCount;
    }
    /// <summary>
    /// Player lineup only; helpers come from SelectedHelperMonsters.
    /// </summary>
    public List<MonsterDefinition> SelectedMonsters()
    {
        return m_playerMonstersContext.SelectedMonsters;
    }

    public List<MonsterDefinition> SelectedHelperMonsters()
    {
        return m_helperMonstersContext.SelectedMonsters;
    }


    /// <summary>
    /// Refused while boost-locked; any monster with a helper type goes to the helper lineup, all
    /// others to the player's, whose answer is returned.
    /// </summary>
    public bool AddMonster( MonsterPortrait portrait )
    {
        if(m_boostLock)
            return false;

        if(portrait.Monster.HelperType != HelperType.None)
        {
            return m_helperMonstersContext.AddMonster(portrait);
        }

        return m_playerMonstersContext.AddMonster(portrait);
    }

    public bool RemoveMonster( MonsterPortrait portrait )
    {
        if(m_boostLock)
            return false;

        if(portrait.Monster.HelperType != HelperType.None)
        {
            return m_helperMonstersContext.RemoveMonster(portrait);
        }

        return m_playerMonstersContext.RemoveMonster(portrait);
    }

    /// <summary>
    /// Waits for the tutorial view to close, then keeps reopening the alias popup, which has no
    /// cancel button and a 16-character limit, until an alias is stored, and only then commits.
    /// </summary>
    IEnumerator WaitNufAndGo() {
        yield return new WaitUntil(() => !SceneSingleton<TutorialView>.Instance.Viewing);
        TextEntryPopup textPopup;
        do {
            TextEntryDefinition definition = new TextEntryDefinition();
            definition.title = "NODE_05_NUF_04";
            definition.defaultText = string.Empty;
            definition.type = TextEntryPopup.LayoutType.Small;
            definition.hasCancelButton = false;
            definition.characterLimit = 16;
            definition.OnOKCoroutine += NameEntry.UpdateAlias;

            textPopup = SceneSingleton<WindowManager>.Instance.ShowPopup("TextEntry", definition) as TextEntryPopup; //show the alias name entry popup
            yield return new WaitUntil(() => textPopup.Closed);

        } while(!NameEntry.HasAliasBeenEntered());
        Commit();
    }

}
