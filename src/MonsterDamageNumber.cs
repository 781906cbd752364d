/*
 * Drives the animated attack number on a monster card. During an attack build-up, SetDamageNumber
 * moves the shown value toward each new total, picks an animator trigger from the player's
 * remaining turns, and plays a tick sound for the direction of change. AttackPressed ends the
 * build-up. Once StartFinalBlow has run, later totals have a stored base added and go through a
 * separate trigger. The animator is enabled before every trigger is set.
 */
using UnityEngine;

public class MonsterDamageNumber : MonoBehaviour
{
    /// <summary>
    /// Trigger names are hashed once and shared by all instances.
    /// </summary>
    private static int s_zeroMatchID = Animator.StringToHash("ZeroMatch");
    private static int s_firstMatchID = Animator.StringToHash("FirstMatch");
    private static int s_secondMatchID = Animator.StringToHash("SecondMatch");
    private static int s_thirdMatchID = Animator.StringToHash("ThirdMatch");
    private static int s_attackPressedID = Animator.StringToHash("AttackPressed");
    private static int s_finalBlowID = Animator.StringToHash("FinalBlow");
    private static int s_finalBlowEndSeqID = Animator.StringToHash("FinalBlowEndSequence");
    private static int s_hide = Animator.StringToHash("Hide");

    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private TextValueAnimator m_textValue;

    /// <summary>
    /// Shows thousands separators with no decimals, so 12345 appears as 12,345. The double strike
    /// format adds a smaller x2 after the number.
    /// </summary>
    [SerializeField]
    private string m_formatting = "{0:#,0}";

    [SerializeField]
    private string m_doubleStrikeFormatting = "{0:#,0}<size=70> x2</size>";

    private MonsterCard m_monsterCard;

    private bool m_finalBlow;
    private int m_finalBlowBaseDamage;

    private int m_lastRemainingMove;
    private bool m_isInAttackBuildUp;

    /// <summary>
    /// True only during a build-up once no turns remain.
    /// </summary>
    public bool CanAttack { get { return m_isInAttackBuildUp && m_lastRemainingMove < 1; } }

    public void Initialise(MonsterCard monsterCard)
    {
        m_monsterCard = monsterCard;
    }

    public void AttackReady(object context)
    {
        m_monsterCard.ShowAttackButton();
    }

    public void AttackPressed()
    {
        // Ends the build-up, so later SetDamageNumber calls return early until one passes
        // updateRemainingMove.
        m_isInAttackBuildUp = false;
        m_animator.enabled = true;
        m_animator.SetTrigger(s_attackPressedID);
    }

    public void Hide()
    {
        m_animator.enabled = true;
        m_animator.SetTrigger(s_hide);
    }

    public void ResetDamageNumber()
    {
        m_textValue.SetRange(0, 0);
        // Calling Update applies the zero range immediately.
        m_textValue.Update();
    }

    public void StartFinalBlow(int damageNumber, int baseDamage)
    {
        m_finalBlow = true;
        m_textValue.SetRange(m_textValue.ActiveValue, damageNumber);
        m_animator.enabled = true;
        m_animator.SetTrigger(s_finalBlowID);
        // Later SetDamageNumber calls add this base: a base of 100 followed by 50 shows 150.
        m_finalBlowBaseDamage = baseDamage;
    }

    public void SetDamageNumber(int damageNumber, bool doubleStrike, bool updateRemainingMove)
    {
        if(m_finalBlow)
        {
            m_animator.enabled = true;
            // Cancels any pending Hide so it does not play after the new number.
            m_animator.ResetTrigger(s_hide);
            m_textValue.SetRange(m_textValue.ActiveValue, m_finalBlowBaseDamage + damageNumber);
            m_animator.SetTrigger(s_finalBlowEndSeqID);
            return;
        }

        HumanPlayer player = SceneSingleton<Battle>.Instance.PlayerOne as HumanPlayer;

        // Only calls with updateRemainingMove start a build-up and refresh the stored turn count;
        // other calls reuse the last count.
        if (updateRemainingMove == true)
        {
            m_isInAttackBuildUp = true;
            m_lastRemainingMove = player.RemainingTurnCount;
            MM.Log.DebugGreen("DamageNumber - Remaining Move: {0}", m_lastRemainingMove);
        }

        // Nothing is shown while the player is locked or while no build-up is running.
        if (player.LockAllActions == true || m_isInAttackBuildUp == false)
        {
            return;
        }

        m_animator.enabled = true;
        m_animator.ResetTrigger(s_hide);

        m_textValue.m_formatting = doubleStrike ? m_doubleStrikeFormatting : m_formatting;

        // The stored turn count picks the trigger: below 1 gives ThirdMatch, 1 gives SecondMatch,
        // 2 gives FirstMatch, and above 2 gives ZeroMatch, so 3 remaining turns gives ZeroMatch.
        if (m_lastRemainingMove < 1)
        {
            m_textValue.SetRange(m_textValue.ActiveValue, damageNumber);
            m_animator.SetTrigger(s_thirdMatchID);
        }
        else if (m_lastRemainingMove == 1)
        {
            m_textValue.SetRange(m_textValue.ActiveValue, damageNumber);
            m_animator.SetTrigger(s_secondMatchID);
        }
        else if (m_lastRemainingMove == 2)
        {
            m_textValue.SetRange(m_textValue.ActiveValue, damageNumber);
            m_animator.SetTrigger(s_firstMatchID);
        }
        else if (m_lastRemainingMove > 2)
        {
            m_textValue.SetRange(m_textValue.ActiveValue, damageNumber);
            m_animator.SetTrigger(s_zeroMatchID);
        }

        // Ticks up when ActiveValue is below the target and down when it is above; there is no
        // sound when they are equal.
        if (m_textValue.ActiveValue != damageNumber)
        {
            if (m_textValue.ActiveValue < damageNumber)
            {
                SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.BattleUI.AttackValueTickUp);
            }
            else
            {
                SceneSingleton<AudioTriggerManager>.Instance.TriggerAudio(AudioTriggerIDs.Instance.BattleUI.AttackValueTickDown);
            }
        }
    }
}
