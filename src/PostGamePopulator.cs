/*
 * Drives the post-battle screen as a state machine that runs stars, master level, rewards and
 * monster experience in turn, then finishes. OnEnable takes the BattleResults singleton, resets
 * the completion flags, fills the monster portraits, subscribes to level-up events and sets the
 * first state. ChangePostGameFlow enters a state and starts its animation. Animator signal
 * callbacks and level-up events set completion flags and call ProcessPostGameFlow, which moves on
 * only when the current state's flags are set. While the master level-up popup is open, the master
 * animation is paused and key skipping is off. Once the animator reaches the end,
 * NextButtonClicked picks the following window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using Core = MelriLor.Core;

public class PostGamePopulator : SceneSingleton<PostGamePopulator>
{
    /// <summary>
    /// Raised on every enable and disable; starting as empty lambdas lets them be invoked without a
    /// null check.
    /// </summary>
    public static System.Action PostGameEnter = () => { };
    public static System.Action PostGameExit = () => { };
    public System.Action Skip = () => { };

    [SerializeField]
    private Animator m_animator = null;
    [SerializeField]
    private PostGameRewardPopulator m_rewardsPopulator = null;
    [SerializeField]
    private PostGameExperiencePopulator m_experiencePopulator = null;

    [SerializeField]
    private float m_rewardsInitialDelay = 0.5f;
    [SerializeField]
    private float m_monsterExperienceInitialDelay = 0.5f;

    /// <summary>
    /// Current step; it is reset to None on each enable, so the first ChangePostGameFlow call
    /// always takes effect.
    /// </summary>
    private PostGameFlowState m_postGameflowState = PostGameFlowState.None;

    BattleResults m_results = null;

    /// <summary>
    /// Stars to show; fed to the animator's Stars parameter and compared with each OnStarAppeared
    /// signal.
    /// </summary>
    int m_starsAchieved = 0;
    /// <summary>
    /// Count of non-helper team members, fed to the animator's Team parameter.
    /// </summary>
    int m_monstersInTeam = 0;

    /// <summary>
    /// Completion flags checked by ProcessPostGameFlow; each is set by its own callback and reset
    /// in OnEnable.
    /// </summary>
    bool m_starsAnimFinished = false;
    bool m_masterLevelUpFinished = false;
    bool m_rewardsFinished = false;
    bool m_monsterExperienceFinished = false;
    /// <summary>
    /// Lets any key press push the animator ahead; turned off while a master level-up popup is
    /// showing.
    /// </summary>
    bool m_allowSkipping = false;
    /// <summary>
    /// Makes the shard popup branch in NextButtonClicked run at most once per enable.
    /// </summary>
    bool m_seenShardsPopup = false;

    void OnEnable()
    {
        m_results = Core.Singleton<BattleResults>.Instance;

        m_allowSkipping = NUF.SkipPostGameAnimEnabled();

        m_masterLevelUpFinished = false;
        m_rewardsFinished = false;
        m_monsterExperienceFinished = false;
        m_seenShardsPopup = false;
        m_postGameflowState = PostGameFlowState.None;

        // The master level-up animation is prepared only when some master experience was earned.
        if (m_results.MasterExperience > 0)
        {
            SceneSingleton<MasterLevelUpdater>.Instance.PrepareForLevelUpAnim(m_results.MasterExperience);
        }

        // A result with no node counts as zero stars, whatever Stars holds.
        m_starsAchieved = m_results.Node == null ? 0 : m_results.Stars;

        // With zero stars the stars step is already done, so the next ProcessPostGameFlow call can
        // leave Stars or LostBattle without a matching star signal.
        if (m_starsAchieved == 0)
        {
            m_starsAnimFinished = true;
        }
        else
        {
            m_starsAnimFinished = false;
        }

        m_monstersInTeam = 0;
        List<Definitions.MonsterDefinition> team = m_results.PlayerMonsters;
        if (team != null)
        {
            for (int i = 0; i < team.Count; ++i)
            {
                Definitions.MonsterDefinition monster = team[i];
                if (monster.HelperType == Definitions.HelperType.None)
                {
                    // This counter is reset above on each enable, so it reflects only the
                    // current team.
                    m_monstersInTeam++;
                }
            }
        }

        // Portraits are filled before any animation starts. Each subscription here is undone in
        // OnDisable, so repeated enables do not stack handlers.
        m_experiencePopulator.PopulatePortraits(m_results);
        m_experiencePopulator.MonsterLevelUpFinished += OnMonsterLevelUpFinished;
        MasterLevelUpdater.MasterLevelledUp += OnMasterLevelUp;
        MasterLevelUpdater.MasterLevelUpFinished += OnMasterLevelUpFinished;


        PostGameEnter();

        // in the post battle screen, always award the player for their experience earned

        if (m_results.Victory)
        {
            // setting the initial post game flow state will cause the scene to begin
            ChangePostGameFlow(PostGameFlowState.Stars);
        }
        else
        {
            // for copy, in the app currently we always play the stars anim regardless of victory.
            ChangePostGameFlow(PostGameFlowState.LostBattle);
        }

        // Reported to the boot loader only after the first flow state has been set.
        SceneSingleton<BootLoader>.Instance.Loaded();

        Funnel.TrackNodePostgame();
    }

    public void OnDisable()
    {
        MasterLevelUpdater.MasterLevelledUp -= OnMasterLevelUp;
        MasterLevelUpdater.MasterLevelUpFinished -= OnMasterLevelUpFinished;

        // Visual currency updates are unblocked on exit as well as when currency appears.
        Core.Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = false;

        PostGameExit();

        m_experiencePopulator.MonsterLevelUpFinished -= OnMonsterLevelUpFinished;
    }

    /// <summary>
    /// Setting the post game flow state will cause the post game population animations to begin.
    /// What animations begin is based on the state passed-in. 
    /// </summary>
    /// <param name="newState">New state.</param>
    private void ChangePostGameFlow(PostGameFlowState newState)
    {
        // Re-entering the current state does nothing, so a repeated completion callback cannot
        // restart that state's animation.
        if (m_postGameflowState != newState)
        {
            m_postGameflowState = newState;

            switch (newState)
            {
                case PostGameFlowState.LostBattle:
                    // Both battle outcomes drive the same Stars parameter; the star callbacks then
                    // end this step.
                    m_animator.SetInteger("Stars", m_starsAchieved);
                    break;
                case PostGameFlowState.Stars:
                    m_animator.SetInteger("Stars", m_starsAchieved);

                    break;
                case PostGameFlowState.MasterLevel:
                    // This step ends when MasterLevelUpdater raises MasterLevelUpFinished, which
                    // reaches OnMasterLevelUpFinished.
                    m_experiencePopulator.PlayMasterLevelUp();

                    break;
                case PostGameFlowState.Rewards:
                    // With no rewards the step is skipped at once: the flag is set, and
                    // ProcessPostGameFlow moves straight to MonsterExperience within this same
                    // call.
                    if (m_rewardsPopulator.UniqueRewards == 0)
                    {
                        m_rewardsFinished = true;
                        ProcessPostGameFlow();
                    }
                    else
                    {
                        StartCoroutine(BeginRewardsAnim());
                    }
                    break;

                case PostGameFlowState.MonsterExperience:
                    StartCoroutine(BeginMonsterLevelUpAnim());

                    break;
                case PostGameFlowState.Finished:
                    // Sets the animator's Next flag, the same flag that a skip key press sets.
                    m_animator.SetBool("Next", true);
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Processes the post game flow state, if it's finished the state determines the 
    /// next post game animation to begin.
    /// </summary>
    private void ProcessPostGameFlow()
    {
        // Called by every completion callback. It moves on from the current state only, so a flag
        // set for a later step waits until that step is reached.
        switch (m_postGameflowState)
        {
            case PostGameFlowState.LostBattle:
                if (m_starsAnimFinished)
                {
                    ChangePostGameFlow(PostGameFlowState.MasterLevel);
                }
                break;
            case PostGameFlowState.Stars:
                if (m_starsAnimFinished)
                {
                    ChangePostGameFlow(PostGameFlowState.MasterLevel);
                }
                break;
            case PostGameFlowState.MasterLevel:
                // Stars are checked again here as well as master level.
                if (m_masterLevelUpFinished && m_starsAnimFinished)
                {
                    ChangePostGameFlow(PostGameFlowState.Rewards);
                }
                break;
            case PostGameFlowState.Rewards:
                if (m_rewardsFinished)
                {
                    ChangePostGameFlow(PostGameFlowState.MonsterExperience);
                }
                break;
            case PostGameFlowState.MonsterExperience:
                if (m_monsterExperienceFinished)
                {
                    ChangePostGameFlow(PostGameFlowState.Finished);
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Unity update callback.
    /// </summary>
	public void Update()
	{
		// Skipping only sets the animator's Next flag; the flow state and completion flags are
		// left unchanged.
		if(m_allowSkipping && Input.anyKeyDown)
		{
			m_animator.SetBool("Next", true);
		}
	}

    private IEnumerator BeginRewardsAnim()
    {
        // After the delay, the Currency parameter gets the number of tiles to show; the animator's
        // currency signals then finish this step.
        yield return new WaitForSeconds(m_rewardsInitialDelay);
        m_animator.SetInteger("Currency", m_rewardsPopulator.UniqueRewards);
    }

    private IEnumerator BeginMonsterLevelUpAnim()
    {
        yield return new WaitForSeconds(m_monsterExperienceInitialDelay);
        // The animator's Team count is set before the portrait level-up animations begin.
        m_animator.SetInteger("Team", m_monstersInTeam);
        m_experiencePopulator.PlayMonsterLevelUp();
    }

    /// <summary>
    /// Invoked by the post battle panel when the 'Next' button is clicked via a
    /// General Data Event Manager.
    /// </summary>
    public void NextButtonClicked()
    {
        // Chooses one next window in priority order: the first shard popup, then a captured
        // monster, a captured artefact, the rate prompt, the gacha upsell after a loss, or else
        // exit.
        if (m_rewardsPopulator.HasShardRewards && !m_seenShardsPopup)
        {
            m_seenShardsPopup = true;
            StartCoroutine(ShowMonsterShardsPopup());
        }
        else if (m_results.CaptureMonster != null)
	    {
            Core.Singleton<WindowFlow>.Instance.Trigger("MonsterDrop");
        }
        else if (m_results.CaptureArtefact != null)
        {
            Core.Singleton<WindowFlow>.Instance.Trigger("ArtefactDrop");
        }
        else if(RateGame.ShouldShowRateGameNow() == true)
        {
            Core.Singleton<WindowFlow>.Instance.Trigger("RateGameUpsell");
        }
        else if (!m_results.Victory)
	    {
            Core.Singleton<WindowFlow>.Instance.Trigger("GachaUpsell");
	    }
	    else
	    {
            Core.Singleton<WindowFlow>.Instance.Trigger("Exit");
        }
    }

    private IEnumerator ShowMonsterShardsPopup()
    {
        // HasShardRewards was true on entry, so the first shard reward is present here.
        PostGameRewardShards shardReward = m_rewardsPopulator.GetMonsterShardReward();
        MonsterEvolutionContext context = new MonsterEvolutionContext(shardReward.Monster, shardReward.ShardAmount);
        var state = Core.Singleton<WindowFlow>.Instance.Trigger("MonsterEvolutionPopup", context);
        // First waits for the popup's state to become active, then waits for that state to exit,
        // before moving on.
        yield return new WaitUntil(() => Core.Singleton<WindowFlow>.Instance.ActiveState == state);
        yield return new WaitUntil(() => state.StateHasExited == true);
        // The shown reward is removed and NextButtonClicked runs again; with m_seenShardsPopup now
        // set, it goes on to the drop, prompt, upsell or exit windows.
        m_rewardsPopulator.RemoveShardReward(shardReward);
        NextButtonClicked();
    }

    /// <summary>
    /// Invoked when a post game master level explode has finished
    /// </summary>
    public void OnMasterLevelUpFinished()
    {
        Log.Debug("MD | OnMasterLevelUpFinished()");
        m_masterLevelUpFinished = true;
        ProcessPostGameFlow();
    }


    /// <summary>
    /// Animator signal for a result with no stars; it ends the stars step directly.
    /// </summary>
    public void OnNoStars(AnimatorWaitContext context)
    {
        m_starsAnimFinished = true;
        ProcessPostGameFlow();
    }

    /// <summary>
    /// Processes the star appeared.
    /// </summary>
    /// <param name="context">Star param string, expected to be sent in as AnimatorBehaviourSignalProcessor -> AnimatorWaitManager</param>
    public void OnStarAppeared(AnimatorWaitContext context)
    {
        Log.Debug("MD | OnStarAppeared(): " + context.ParamString);
        int stars = 0;
        // A missing or non-numeric parameter parses as 0. Only the star count equal to
        // m_starsAchieved ends the step: with 3 stars, signals 1 and 2 are ignored and 3 advances
        // the flow.
        int.TryParse(context.ParamString, out stars);
        if (m_starsAchieved == stars)
        {
            m_starsAnimFinished = true;
            ProcessPostGameFlow();
        }
    }
    /// <summary>
    /// Called when the Currency Icon appears post-game after the stars display
    /// </summary>
    /// <param name="context">Star param string, expected to be sent in as AnimatorBehaviourSignalProcessor -> AnimatorWaitManager</param>
    public void OnCurrencyAppeared(AnimatorWaitContext context)
    {
        Log.Debug("MD | OnCurrencyAppeared(): " + context.ParamString);
        // Every currency signal unblocks visual wallet updates, including signals that do not end
        // the step.
        Core.Singleton<PlayerState>.Instance.Wallet.BlockVisualCurrencyUpdate = false;
        int amount = 0;
        int.TryParse(context.ParamString, out amount);
        // This matches the same way as stars: the step ends when the signalled count equals
        // UniqueRewards.
        if (amount == m_rewardsPopulator.UniqueRewards)
        {
            m_rewardsFinished = true;
            ProcessPostGameFlow();
        }
    }
    /// <summary>
    /// Called when no Currency is to be awarded post game, indicated by the Star Count being zero.
    /// </summary>
    /// <param name="context">Star param string, expected to be sent in as AnimatorBehaviourSignalProcessor -> AnimatorWaitManager</param>
    public void OnSoftCurrencyAppeared(AnimatorWaitContext context)
    {
        Log.Debug("MD | OnSoftCurrencyAppeared()");
        // Ends the rewards step without checking any count.
        m_rewardsFinished = true;
        ProcessPostGameFlow();
    }

    public void OnCurrencyDisabled(AnimatorWaitContext context)
    {
        Log.Debug("MD | OnCurrencyDisabled()");
        m_rewardsFinished = true;
        ProcessPostGameFlow();
    }

    private void OnMasterLevelUp(int newLevel)
    {
        Log.Debug("MD | OnMasterLevelUp():{0}", newLevel);
        // The master level-up coroutine holds on its current step while the popup is shown.
        m_experiencePopulator.PauseMasterLevelUp(true);

        MasterLevelUpContext context = new MasterLevelUpContext(newLevel);
        // Skipping stays off when ShowPopup returns true, and comes back in
        // OnMasterLevelUpPopupClosed.
        m_allowSkipping = !SceneSingleton<WindowManager>.Instance.ShowPopup<MasterLevelUpContext>("MasterLevelUp", context, OnMasterLevelUpPopupClosed);
    }

    private void OnMasterLevelUpPopupClosed()
    {
        Log.Debug("MD | OnMasterLevelUpPopupClosed()");
        m_allowSkipping = true;
        // Resumes the master level-up coroutine.
        m_experiencePopulator.PauseMasterLevelUp(false);
    }

    public void OnMonsterLevelUpFinished()
    {
        Log.Debug("MD | OnMonsterLevelUpFinished()");
        // Raised by the experience populator when its monster level-up sequence ends.
        m_monsterExperienceFinished = true;
        ProcessPostGameFlow();
    }

    /// <summary>
    /// Declared in flow order, but transitions come only from ProcessPostGameFlow. None is the
    /// reset value, and LostBattle takes the place of Stars after a defeat.
    /// </summary>
    private enum PostGameFlowState
    {
        None,
        LostBattle,
        Stars,
        MasterLevel,
        Rewards,
        MonsterExperience,
        Finished
    }
}
