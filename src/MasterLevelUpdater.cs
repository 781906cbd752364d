/*
 * Shows the player's master level and experience bar, and plays a level-up fill.
 * PrepareForLevelUpAnim rewinds the display to the level and experience held before a given gain
 * and stores it in m_oldMasterLevel; LevelUpAnim then fills the bar from there to the live
 * PlayerState values, raising MasterLevelledUp for each level crossed and MasterLevelUpFinished at
 * the end. Without a prior prepare, LevelUpAnim only clears state and raises the finish event.
 */
using Definitions;
using MelriLor.Core;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stores a single player level and xp 
/// </summary>
public class MasterLevelState
{
    /// <summary>
    /// Plain holder of a rewound level, its experience and that level's definition, built by
    /// PrepareForLevelUpAnim.
    /// </summary>
    public MasterLevelState(long level, long experience, PlayerLevellingDefinition definition)
    {
        Level = level;
        Experience = experience;
        Definition = definition;
    }

    public long Level
    {
        get;
        set;
    }

    public long Experience
    {
        get;
        set;
    }

    public PlayerLevellingDefinition Definition
    {
        get;
        set;
    }
}


public class MasterLevelUpdater : MelriLor.Core.SceneSingleton<MasterLevelUpdater>
{
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_playerMasterLevel;

    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image m_playerMasterExperienceBar;

    [UnityEngine.SerializeField]
    private float m_masterLevelUpSpeed = 0.6f;

    /// <summary>
    /// Initialised with empty handlers so they can be invoked without checking for subscribers.
    /// </summary>
    public static Action<int> MasterLevelledUp = (a) => { };
    public static Action MasterLevelUpFinished = () => { };

    private PlayerState m_playerState;


    /// <summary>
    /// Set by PrepareForLevelUpAnim and cleared at the end of LevelUpAnim; whether it is set
    /// decides if an animation plays.
    /// </summary>
    private MasterLevelState m_oldMasterLevel;

    private void OnEnable()
    {
        m_playerState = PlayerState.Instance;

        if (m_playerState)
        {
            UpdateMasterLevel();
        }
    }

    public void UpdateMasterLevel()
    {
        PlayerStateLevelling levelling = PlayerState.Instance.Levelling;

        m_playerMasterLevel.text = levelling.MasterLevel.ToString();
        // Fill is experience over the current level's XP, clamped to 0..1; 30 of 120 gives 0.25.
        float masterProgress = UnityEngine.Mathf.Clamp((float)levelling.MasterExperience / (float)levelling.Definition.XP, 0.0f, 1.0f);
        m_playerMasterExperienceBar.fillAmount = masterProgress;
    }

    public void PrepareForLevelUpAnim(long experienceGained)
    {
        PlayerStateLevelling levelling = PlayerState.Instance.Levelling;
        long rollbackLevel = levelling.MasterLevel;
        long rollbackExperience = levelling.MasterExperience;

        long newLevel = rollbackLevel;
        long newExperience = rollbackExperience;

        // A gain that fits within the current level's experience just subtracts: 20 XP minus a
        // gain of 15 rewinds to 5 XP at the same level.
        if (experienceGained <= rollbackExperience)
        {
            // did not reach next level, simple rollback to last available state
            newExperience = rollbackExperience - experienceGained;
            newLevel = rollbackLevel;

        }
        else
        {
            // Experience still to undo after emptying the current level; the walk starts one level
            // below, whose XP had to be filled to reach the current level.
            long remainingExperience = experienceGained - rollbackExperience;

            // reached next level, figure out how many max masters we'll reach
            long levelIterator = rollbackLevel - 1;
            while (remainingExperience > 0)
            {
                PlayerLevellingDefinition definition = MonstersDatabase.Instance.GetPlayerLevelling((int)levelIterator);

                if (definition == null)
                {
                    // team failsafe
                    newExperience = 0;
                    // A missing definition stops the walk at the current iterator level with empty
                    // experience.
                    remainingExperience = 0;
                }
                else if (remainingExperience == definition.XP)
                {
                    // level was never acquired, simple rollback to last xp
                    newExperience = 0;
                    // Undoing exactly one level's XP lands at the start of that level.
                    remainingExperience = 0;
                }
                else if (remainingExperience < definition.XP)
                {
                    // master wasn't cleared, but we can rollback to the difference
                    newExperience = definition.XP - remainingExperience;
                    remainingExperience = 0;
                }
                else if (remainingExperience >= definition.XP)
                {
                    // cleared, move down a master level
                    remainingExperience -= definition.XP;
                    levelIterator--;

                    // failsafe to prevent dropping below 1, in which case should have early exited above
                    if (levelIterator < 1)
                    {
                        levelIterator = 1;
                    }
                }
            }

            newLevel = levelIterator;
        }

        m_playerMasterLevel.text = newLevel.ToString();
        // The rewound level's own definition is used so the fill matches the level shown.
        PlayerLevellingDefinition levelDefinition = MonstersDatabase.Instance.GetPlayerLevelling((int)newLevel);

        float masterProgress = UnityEngine.Mathf.Clamp((float)newExperience / (float)levelDefinition.XP, 0.0f, 1.0f);
        m_playerMasterExperienceBar.fillAmount = masterProgress;

        m_oldMasterLevel = new MasterLevelState(newLevel, newExperience, levelDefinition);
    }

    public IEnumerator LevelUpAnim(long experienceGained)
    {
        if (m_oldMasterLevel != null)
        {
            // Starts from the fill PrepareForLevelUpAnim left on the bar.
            float position = m_playerMasterExperienceBar.fillAmount;
            float target = 0.0f;
            bool levelUp = false;
            int onScreenLevel = (int)m_oldMasterLevel.Level;
            CalculateTarget(onScreenLevel, out target, out levelUp);

            bool transitioning = true;

            while (transitioning)
            {
                // Each step advances by the speed times the frame delta, with a fixed-update wait
                // between steps.
                float step = m_masterLevelUpSpeed * UnityEngine.Time.deltaTime;

                position += step;

                if (position >= target)
                {
                    position = target;

                    // A full bar that stands for a crossed level resets to empty, shows the next
                    // level and raises MasterLevelledUp with it.
                    if (levelUp)
                    {
                        position = 0f;

                        onScreenLevel++;
                        m_playerMasterLevel.text = onScreenLevel.ToString();

                        MasterLevelledUp(onScreenLevel);
                    }

                    CalculateTarget(onScreenLevel, out target, out levelUp);                    

                    // Stops only when the newly computed target equals the position. Rewound to
                    // level 4 at 0.7 with the player now at level 5 with 20 of 120, the bar fills
                    // to 1, resets to 0 showing 5, fills to about 0.17 and stops; a final target
                    // of 0 ends right after the reset.
                    transitioning = (position != target);
                }

                m_playerMasterExperienceBar.fillAmount = position;

                if (transitioning)
                {
                    yield return new UnityEngine.WaitForFixedUpdate();
                }
            }
        }

        m_oldMasterLevel = null;
        // Raised even when no animation was prepared.
        MasterLevelUpFinished();

        yield break;
    }

    // Ensures we always work to either 0 or 100% depending on where we are.
    void CalculateTarget(int currentLevel, out float target, out bool leveledUp)
    {
        PlayerStateLevelling levelling = PlayerState.Instance.Levelling;
        // Any on-screen level other than the live master level is treated as still to be crossed,
        // so the target is a full bar.
        if (currentLevel != levelling.MasterLevel)
        {
            target = 1.0f;
            leveledUp = true;
        }
        else
        {
            // On the live level the target is the live experience fraction.
            target = (float)levelling.MasterExperience / (float)levelling.Definition.XP;
            leveledUp = false;
        }
    }
}
