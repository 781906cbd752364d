/*
 * Central table of the event names that audio code posts through AudioTriggerManager, held as a
 * ScriptableObject loaded from Resources on first use. IDs are grouped into nested classes by
 * screen or system, each a set of public string fields with defaults. Callers write
 * AudioTriggerIDs.Instance.Board.HoldStart instead of a literal. The Monster group builds voice
 * IDs from a monster definition instead of holding fixed strings.
 */
using UnityEngine;

public class AudioTriggerIDs : ScriptableObject
{
    private static AudioTriggerIDs s_instance = null;
    /// <summary>
    /// Loads the asset named AudioTriggerIDs from a Resources folder on first access and reuses it
    /// afterwards. If the load finds nothing or the cast fails, the result is null and the next
    /// access tries again.
    /// </summary>
    public static AudioTriggerIDs Instance
	{
        get
        {
            if (s_instance == null)
            {
                s_instance = Resources.Load("AudioTriggerIDs") as AudioTriggerIDs;
            }

            return s_instance;
        }
    }

    #region Trigger Groups
    /// <summary>
    /// One instance per group, created through the field initializers so every ID starts with its
    /// default value.
    /// </summary>
    public BoardTriggers Board = new BoardTriggers();
    public UITriggers UI = new UITriggers();
    public UICardTriggers UICard = new UICardTriggers();
    public UIButtonTriggers UIButtons = new UIButtonTriggers();
    public BattleUITriggers BattleUI = new BattleUITriggers();
    public MonsterSelectScreenTriggers MonsterSelectScreen = new MonsterSelectScreenTriggers();
    public PostBattleRewardsScreenTriggers PostBattleRewardsScreen = new PostBattleRewardsScreenTriggers();
    public MapScreenTriggers MapScreen = new MapScreenTriggers();
    public BoostScreenTriggers BoostScreen = new BoostScreenTriggers();
    public EvoScreenTriggers EvoScreen = new EvoScreenTriggers();
    public CaptureScreenTriggers CaptureScreen = new CaptureScreenTriggers();
    public MonsterInfoTriggers MonsterInfo = new MonsterInfoTriggers();
    public MonsterTriggers Monster = new MonsterTriggers();
    public MusicTriggers Music = new MusicTriggers();
    public MonsterCaptureTriggers MonsterCapture = new MonsterCaptureTriggers();
    #endregion

    #region Battle UI Triggers
    /// <summary>
    /// IDs for the monster card in the battle interface; ticking up and ticking down are separate
    /// events.
    /// </summary>
    public class BattleUITriggers
    {
        public string AttackValueTickUp = "BATTLE/UI/MonsterCard/Attack_Value_Tick";
        public string AttackValueTickDown = "BATTLE/UI/MonsterCard/Attack_Value_Tick_Down";

        public string Revive = "BATTLE/UI/Card/Revive";
    }
    #endregion

    #region Board Triggers
    /// <summary>
    /// The seven Hold IDs are the ones AudioGemInputManager posts during a gem drag: start, new
    /// cluster, loop start and end, element loop start and end, and the power gem indicator.
    /// </summary>
    public class BoardTriggers
    {
        public string HoldStart = "Board/Gem/Hold_Start";
        public string HoldNewCluster = "Board/Gem/Hold_New_Cluster";
        public string HoldLoopStart = "Board/Gem/Hold_Loop_Start";
        public string HoldLoopEnd = "Board/Gem/Hold_Loop_End";
        public string HoldElementLoopStart = "Board/Gem/Hold_Loop_Element_Start";
        public string HoldElementLoopEnd = "Board/Gem/Hold_Loop_Element_End";
        public string HoldPowerGemIndicator = "Board/PowerGem/Hold_Indicator";

        public string GemPop = "Board/Gem/Pop";
        public string GemAppear = "Board/Gem/Appear";

        /// <summary>
        /// Each board layout effect has a pair of events, such as applied with removed, tick,
        /// destroy or activated.
        /// </summary>
        public string LayoutDecayApplied = "Board/Layout/DECAY_Applied";
        public string LayoutDecayTick = "Board/Layout/DECAY_Tick";
        public string LayoutDecayDestroy = "Board/Layout/DECAY_Destroy";

        public string LayoutFreezeApplied = "Board/Layout/FREEZE_Applied";
        public string LayoutFreezeRemoved = "Board/Layout/FREEZE_Removed";

        public string LayoutInfectedApplied = "Board/Layout/INFECTED_Applied";
        public string LayoutInfectedRemoved = "Board/Layout/INFECTED_Removed";

        public string LayoutLockApplied = "Board/Layout/LOCK_Applied";
        public string LayoutLockRemoved = "Board/Layout/LOCK_Removed";

        public string LayoutParasiteApplied = "Board/Layout/PARASITE_Applied";
        public string LayoutParasiteActivated = "Board/Layout/PARASITE_Activated";

        public string LayoutSnareApplied = "Board/Layout/SNARE_Applied";
        public string LayoutSnareRemoved = "Board/Layout/SNARE_Removed";

        /// <summary>
        /// This ID sits under the BATTLE path although it is grouped with the board IDs.
        /// </summary>
        public string FinalBlowGemImpact = "BATTLE/COMBAT/FinalBlow/GemImpact";
    }
    #endregion

    #region General UI triggers
    /// <summary>
    /// General interface events; the tap-and-hold pair covers the press and the completed hold.
    /// </summary>
    public class UITriggers
    {
		public string MasterLevelUp = string.Empty;
		public string MasterXPIncrease = string.Empty;

        public string TapAndHoldDown = "UI/TapAndHold/Down";
        public string TapAndHoldSuccess = "UI/TapAndHold/Success";
    }

    /// <summary>
    /// Monster XP and level sounds shown on a card.
    /// </summary>
    public class UICardTriggers
    {
        public string MonsterXPIncrease = "UI/Card/Monster_XP_Increase";
        public string MonsterLevelUp = "UI/Card/Monster_Level_Up";
    }

    /// <summary>
    /// AudioTriggerManager.TriggerButton builds "UI/Button/{type}_{input}", so type Normal with
    /// input Down produces the same name as NormalDown. The hamburger IDs live under UI/Frame and
    /// can't be reached that way.
    /// </summary>
    public class UIButtonTriggers
    {
        public string CTPDown = "UI/Button/CTP_Down";
        public string CTPUp = "UI/Button/CTP_Up";
        public string CTADown = "UI/Button/CTA_Down";
        public string CTAUp = "UI/Button/CTA_Up";
        public string NormalDown = "UI/Button/Normal_Down";
        public string NormalUp = "UI/Button/Normal_Up";
        public string NormalCancel = "UI/Button/Normal_Cancel";
        public string InactiveDown = "UI/Button/Inactive_Down";
        public string TabDown = "UI/Button/Tab_Down";
        public string HamburgerOpen = "UI/Frame/Hamburger_Open";
        public string HamburgerClose = "UI/Frame/Hamburger_Close";
    }
    #endregion

    #region Specific Menu Triggers
	/// <summary>
	/// Selection and deselection sounds for the monster picker.
	/// </summary>
	public class MonsterSelectScreenTriggers
	{
		public string MonsterSelected = "UI/MonsterSelect/Select_Monster";
        public string MonsterDeselected = "UI/MonsterSelect/Deselect_Monster";
    }

    /// <summary>
    /// Map events: one ID per star count shown on a node, plus the city intro, the node box popping
    /// up and down, and cleanup.
    /// </summary>
    public class MapScreenTriggers
    {
        public string NodeStarOneAppear = "UI/Map/Node/Star_One";
        public string NodeStarTwoAppear = "UI/Map/Node/Star_Two";
        public string NodeStarThreeAppear = "UI/Map/Node/Star_Three";
        public string CityIntro = "UI/Map/City_Intro";
        public string NodeBoxPopUp = "UI/Map/Node/Box_PopUp";
        public string NodeBoxPopDown = "UI/Map/Node/Box_PopDown";
        public string CleanUpInitialized = "UI/Map/Node/CleanUpInitialized";
    }

    /// <summary>
    /// Boost screen sounds for an increase and a pulse.
    /// </summary>
    public class BoostScreenTriggers
    {
        public string BoostIncrease = "UI/BoostScreen/Boost_Increse";
        public string BoostPulse = "UI/BoostScreen/Boost_Pulse";
    }

    /// <summary>
    /// Player level and XP sounds for the rewards screen after battle.
    /// </summary>
    public class PostBattleRewardsScreenTriggers
    {
        public string MasterLevelUp = "UI/PostBattleRewardsScreen/Player_Level_Up";
        public string MasterLevelXPIncrease = "UI/PostBattleRewardsScreen/Player_XP_Increase";
    }

    public class MonsterCaptureTriggers
    {
        public string SuccessStinger = "UI/MonsterCapture/SuccessStinger";
    }

    /// <summary>
    /// Sounds for potions and stat gains in the monster details view.
    /// </summary>
    public class MonsterInfoTriggers
    {
        public string HealthPotion = "UI/MonsterDetails/HealthPotion";
        public string XPPotion = "UI/MonsterDetails/XPPotion";
        public string StatIncrease = "UI/MonsterDetails/Stat_Increase";
    }

    public class EvoScreenTriggers
    {
    }

    public class CaptureScreenTriggers
    {
    }
    #endregion

    #region Monster Triggers
    /// <summary>
    /// Builds voice IDs from a monster definition. AudioMonsterVoiceManager calls all three methods
    /// and plays the results as one set.
    /// </summary>
    public class MonsterTriggers
    {
        /// <summary>
        /// Maps the monster's subtype string to a class voice path. A string switch matches exactly
        /// and is case-sensitive, so "warrior" or an unlisted subtype yields an empty string.
        /// </summary>
        public string GetClassVoiceTrigger(Definitions.MonsterDefinition monster)
        {

            var result = string.Empty;

            switch (monster.Subtype.Subtype)
            {
                case "WARRIOR":
                    result = "MONSTERS/Voice/Class/WARRIOR";
                    break;

                case "TANK":
                    result = "MONSTERS/Voice/Class/TANK";
                    break;

                case "SELFHEALER":
                    result = "MONSTERS/Voice/Class/SELFHEALER";
                    break;

                case "SUPPORTHEALER":
                    result = "MONSTERS/Voice/Class/SUPPORTHEALER";
                    break;

                case "SPECIALIST":
                    result = "MONSTERS/Voice/Class/SPECIALIST";
                    break;

                case "GLASSCANNON":
                    result = "MONSTERS/Voice/Class/GLASSCANNON";
                    break;

                case "STEALTH":
                    result = "MONSTERS/Voice/Class/STEALTH";
                    break;

                case "CROWDCONTROLLER":
                    result = "MONSTERS/Voice/Class/CROWDCONTROLLER";
                    break;
            }

            return result;
        }

        /// <summary>
        /// The same pattern for the five elements; any other element yields an empty string.
        /// </summary>
        public string GetElementVoiceTrigger(Definitions.MonsterDefinition monster)
        {
            var result = string.Empty;

            switch (monster.Element.Identifier)
            {
                case Element.Type.Fire:
                    result = "MONSTERS/Voice/Element/Fire";
                    break;

                case Element.Type.Water:
                    result = "MONSTERS/Voice/Element/Water";
                    break;

                case Element.Type.Earth:
                    result = "MONSTERS/Voice/Element/Earth";
                    break;

                case Element.Type.Light:
                    result = "MONSTERS/Voice/Element/Light";
                    break;

                case Element.Type.Dark:
                    result = "MONSTERS/Voice/Element/Dark";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Has no switch: any category text is appended, so a category of Foo gives
        /// MONSTERS/Voice/Category/Foo whether or not such an event exists. TriggerMonsterVoice
        /// checks the event list before playing.
        /// </summary>
        public string GetCategoryVoiceTrigger(Definitions.MonsterDefinition monster)
        {
            return string.Format("MONSTERS/Voice/Category/{0}", monster.Description.AudioCategory);
        }
    }
    #endregion

    #region Music
    /// <summary>
    /// Music event IDs: one master event per screen plus the battle state changes.
    /// </summary>
    public class MusicTriggers
    {
        public string MasterID = "Music/Master/Master";
        public string MapMusicMasterID = "Music/Map/Master";
        public string PostGameMasterID = "Music/PostGame/Master";
        public string GachaMasterID = "Music/Gacha/Master";
        public string MapBattleMasterID = "Music/Battle/Master";

        public string IntroNUFMasterID = "Music/IntroNUF/Master";

        /// <summary>
        /// Each field name reads From-To, and its ID pairs the same two battle music states.
        /// Together they trace the battle loop from wave intro through the pick, board, combat and
        /// opponent phases back to pick.
        /// </summary>
        public string WaveIntroToPlayerPickPhase = "Music/Battle/WaveIntro_PlayerPickPhase";
        public string PlayerPickPhaseToBoardPhasePartOne = "Music/Battle/PlayerPickPhase_BoardPhasePartOne";
        public string BoardPhasePartOneToBoardPhasePartTwo = "Music/Battle/BoardPhasePartOne_BoardPhasePartTwo";
        public string BoardPhasePartTwoToPlayerCombat = "Music/Battle/BoardPhasePartTwo_PlayerCombat";
        public string PlayerCombatToBoardPhasePartTwo = "Music/Battle/PlayerCombat_BoardPhasePartTwo";
        public string PlayerCombatToOpponentsTurn = "Music/Battle/PlayerCombat_OpponentsTurn";
        public string OpponentsTurnToOpponentCombat = "Music/Battle/OpponentsTurn_OpponentCombat";
        public string OpponentCombatToPlayerPickPhase = "Music/Battle/OpponentCombat_PlayerPickPhase";
        public string AnyStateToWaveOutro = "Music/Battle/AnyState_WaveOutro";
        public string WaveOutroToWaveIntro = "Music/Battle/WaveOutro_WaveIntro";
        public string WaveIntroToOpponentsTurn = "Music/Battle/WaveIntro_OpponentsTurn";


        /// <summary>
        /// AnyState entries can start from any battle state. Final blow and player death then lead
        /// to post game, or death leads to revive and back to the pick phase.
        /// </summary>
        public string AnyStateToFinalBlow = "Music/Battle/AnyState_FinalBlow";
        public string FinalBlowToPostGame = "Music/Battle/FinalBlow_PostGame";
        public string AnyStateToPlayerDeath = "Music/Battle/AnyState_PlayerDeath";
        public string PlayerDeathToPostGame = "Music/Battle/PlayerDeath_PostGame";
        public string PlayerDeathToPlayerRevive = "Music/Battle/PlayerDeathToPlayerRevive";
        public string PlayerReviveToPlayerPickPhase = "Music/Battle/PlayerRevive_PlayerPickPhase";
    }
    #endregion
}
