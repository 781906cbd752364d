/*
 * Shows a monster's damage, armour, critical and max-health figures and animates them counting up
 * after an upgrade. RefreshDetails keeps two snapshots. For a new monster both are set to its
 * stats and drawn at once; for the same monster the old values move to previous and current takes
 * the new ones without redrawing. AnimateToNewValues then fires the upgrade trigger and runs one
 * staggered coroutine per stat. These write into a shared four-slot array, which the main loop
 * copies into the animated snapshot and redraws each frame until it equals current.
 */
using System.Collections;
using Definitions;
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterDetailsStatUpdater : MonoBehaviour
{
    private const string UpgradeTriggerName = "StatUpgrade";

    private const float INITIAL_DELAY = 0.5f;
    private const float DAMAGE_DELAY = .167f;
    private const float ARMOUR_DELAY = .330f;
    private const float CRITICAL_DELAY = .500f;
    private const float MAXHP_DELAY = .667f;
    private const float TICKUP_TIME = .5f;
    private const float TICKUP_TIME_LEVEL_INCREMENT = .3f;

    [SerializeField] private Animator m_Animator;
    [SerializeField] private Text Damage;
    [SerializeField] private Text Armour;
    [SerializeField] private Text Critical;
    [SerializeField] private Text MaxHealth;

    /// <summary>
    /// Slots 0 to 3 hold damage, armour, critical and max health, written by AnimateValue and read
    /// by AnimateToNewValues.
    /// </summary>
    float [] animVals = new float[4];
    MonsterDefinition m_definition;
    Coroutine m_DamageTickup;
    Coroutine m_ArmourTickup;
    Coroutine m_CriticalTickup;
    Coroutine m_MaxHPTickup;
    AudioTriggerIDs m_audioTriggerIDs;
    AudioTriggerManager m_audioTriggerManager;

    #region stat data
    class StatValues
    {
        public float damage;
        public float armour;
        public float critical;
        public float maxhealth;

        public bool Equals(StatValues other)
        {
            return damage == other.damage
                && armour == other.armour
                && critical == other.critical
                && maxhealth == other.maxhealth;
        }

        public void Copy(StatValues fromStats)
        {
            damage = fromStats.damage;
            armour = fromStats.armour;
            critical = fromStats.critical;
            maxhealth = fromStats.maxhealth;
        }

        public void UpdateFromMonster(MonsterDefinition def)
        {
            damage = def.Type.DamageMultiplier * def.Subtype.Damage;
            armour = def.Type.ArmourDamageInverseMultiplier * def.Subtype.Armour;
            // Critical is kept as a percentage, e.g. a 0.05 chance with a multiplier of 1 shows as
            // 5%.
            critical = def.Type.CriticalChanceMultiplier * def.Subtype.Critical * 100.0f;
            maxhealth = def.MaxHealth;
        }
    }

    StatValues previous = new StatValues();
    StatValues current = new StatValues();
    StatValues animated = new StatValues();
    #endregion

    /// <summary>
    /// Audio references are fetched here, so a tick-up relies on Start having run first.
    /// </summary>
    void Start()
    {
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
        m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
    }

    void UpdateStats(StatValues stats)
    {
        Damage.text = LocalizationUtils.FormatNumber(stats.damage, "n0");
        Armour.text = LocalizationUtils.FormatNumber(stats.armour, "n0");
        Critical.text = LocalizationUtils.FormatNumber(stats.critical, "n") + "%";
        MaxHealth.text = LocalizationUtils.FormatNumber(stats.maxhealth, "n0");
    }

    public void RefreshDetails(MonsterDefinition def)
    {
        // Same monster: the shown stats become previous, so a later AnimateToNewValues counts up
        // from them.
        if (m_definition == def)
        {
            previous.Copy(current);
            current.UpdateFromMonster(def);
        }
        else
        {
            current.UpdateFromMonster(def);
            previous.Copy(current);
            UpdateStats(current);
        }
        m_definition = def;
    }

    IEnumerator AnimateValue(float delay, float time, float fromVal, float toVal, int animValIdx)
    {
        // Holds the start value during the delay so the display loop shows the old figure rather
        // than a stale slot.
        animVals[animValIdx] = fromVal;
        yield return new WaitForSeconds(delay);
        m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.MonsterInfo.StatIncrease);
        // Rate per second that covers the gap in time seconds; e.g. 100 to 160 over 0.8 s climbs
        // 75 per second.
        var increment = (toVal - fromVal) / time;
        var anim = fromVal;
        // Only counts upward; if toVal is not above fromVal the loop is skipped and the target is
        // set straight away.
        while(anim < toVal)
        {
            animVals[animValIdx] = anim;
            yield return null;
            anim += increment * Time.deltaTime;
        }
        // Snaps to the exact target so the Equals check in AnimateToNewValues can succeed despite
        // frame-step overshoot.
        animVals[animValIdx] = toVal;
        yield break;
    }

    public IEnumerator AnimateToNewValues(int levelUpCount)
    {
        // delay before starting tickup
        yield return new WaitForSeconds(INITIAL_DELAY);

        // trigger the up arrow animation
        m_Animator.SetTrigger(UpgradeTriggerName);

        // lengthen the tick up proportionally to the number of ticks
        var tickupTime = TICKUP_TIME + levelUpCount * TICKUP_TIME_LEVEL_INCREMENT;

        // begin subroutines for each animated value
        m_DamageTickup = StartCoroutine(AnimateValue(DAMAGE_DELAY, tickupTime, previous.damage, current.damage, 0));
        // Stats start about a sixth of a second apart (0.167, 0.33, 0.5, 0.667 s), each running
        // for tickupTime, e.g. 0.5 + 2 × 0.3 = 1.1 s after two level-ups.
        m_ArmourTickup = StartCoroutine(AnimateValue(ARMOUR_DELAY, tickupTime, previous.armour, current.armour, 1));
        m_CriticalTickup = StartCoroutine(AnimateValue(CRITICAL_DELAY, tickupTime, previous.critical, current.critical, 2));
        m_MaxHPTickup = StartCoroutine(AnimateValue(MAXHP_DELAY, tickupTime, previous.maxhealth, current.maxhealth, 3));

        // wait until all values match
        do
        {
            // Copies the shared slots every frame; the loop ends only once all four slots equal
            // their targets.
            animated.damage = animVals[0];
            animated.armour = animVals[1];
            animated.critical = animVals[2];
            animated.maxhealth = animVals[3];
            UpdateStats(animated);
            yield return null;
        } while(!animated.Equals(current));
    }
}
