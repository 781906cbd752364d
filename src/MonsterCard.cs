/*
 * Drives one monster's battle card. Populate binds the card to a Monster, an Animator and a
 * MonsterCardActivatedSkill bar. It subscribes to the monster's health, death, attack-charge,
 * silence and passive-skill events, puts a portrait into each locator and sets up the health and
 * skill bars. After that, most public methods set animator triggers or bools, while the event
 * handlers keep the health text, fill, ghost fill, low-health vignette and damage number in step
 * with the monster. Button presses go to the owner's delegates unless the tutorial click injection
 * takes them. Populate must run before Start, and SetupDamageNumber before the damage-number calls
 * that do not test for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



using MelriLor.Core;

using Skills;

public class MonsterCard : MonoBehaviour
{
    [HeaderAttribute("Monster")]
    [SerializeField]
    Image m_classIcon = null;
    /// <summary>
    /// Pooled prefab that is spawned on the card for two seconds when a non-boost passive skill
    /// triggers; it must carry a PassiveSkillFX component.
    /// </summary>
    [SerializeField]
    GameObject m_passiveSkillPrefab = null;
    /// <summary>
    /// Holds the calculated damage while ToggleAttackDamage(true) is in effect.
    /// </summary>
    [SerializeField]
    Text m_attackText = null;

    /// <summary>
    /// Each locator gets its own portrait instance in Populate.
    /// </summary>
    [HeaderAttribute("Portrait")]
    [SerializeField]
    GameObject[] m_portraitLocators = null;

    [HeaderAttribute("Elemental Colouring")]
    [SerializeField]
    ElementalColouring m_elementalColouring = null;

    //-------------------------------------------------------------------------
    [SerializeField, HeaderAttribute("Health")]
    PPUIImage m_healthSlider = null;
    /// <summary>
    /// Trailing fill value sent to the health bar material. After each health update it is lerped
    /// toward the new fill over half a second, so lost health shows as a shrinking segment.
    /// </summary>
    float m_healthGhost;
    [SerializeField]
    Text m_healthText = null;

    //-------------------------------------------------------------------------
    [HeaderAttribute("Indicators")]
    [SerializeField]
    Transform m_arrow = null;
    /// <summary>
    /// Passed to the monster's effects as the anchor for the boost effect.
    /// </summary>
    [SerializeField]
    Transform m_boost = null;

    //-------------------------------------------------------------------------
    [SerializeField, HeaderAttribute("Buttons")]
    GameObject m_attackButton = null;
    [SerializeField]
    GameObject m_skillButton = null;
    [SerializeField]
    GameObject m_reviveButton = null;

    //-----------------------------------------------------------------
    [SerializeField, HeaderAttribute("NUF")]
    public TutorialObject TutorialAttackButton = null;

    [SerializeField]
    public TutorialObject SkillButton = null;

    [SerializeField]
    public TutorialObject TutorialEntireCard = null;

    // Action Events
    public Action<MonsterCard> CardPressed;
    /// <summary>
    /// For SkillPressed and AttackPressed, a true result means the press was accepted, which hides
    /// the matching button and flashes the card.
    /// </summary>
    public Func<MonsterCard, bool> SkillPressed;
    public Func<Monster, bool> AttackPressed;
    /// <summary>
    /// Starts as an empty delegate, so OnRevivePressed can invoke it without a null check.
    /// </summary>
    public Action<Monster> RevivePressed = delegate (Monster a) { };
    //---------------------------------------------------------------------------------
    // MISMANAGED
    //---------------------------------------------------------------------------------
    // Monster
    Monster m_monster;

    // MonsterCardActivatedSkill
    MonsterCardActivatedSkill m_activatedSkill;

    // MonsterDamageNumber
    MonsterDamageNumber m_damageNumber;

    // Animator
    Animator m_animator;
    /// <summary>
    /// Animator parameter hashes, computed once for the type. They must match the parameter names
    /// in the card's animator controller.
    /// </summary>
    static int s_moveCounterNextPip = Animator.StringToHash("MoveCounterNextPip");
    static int s_moveCounterReset = Animator.StringToHash("MoveCounterReset");
    static int s_defocus = Animator.StringToHash("Defocus");
    static int s_noTouch = Animator.StringToHash("NoTouch");
    static int s_flash = Animator.StringToHash("Flash");
    static int s_highlightOn = Animator.StringToHash("HighlightOn");
    static int s_highlightOff = Animator.StringToHash("HighlightOff");
    static int s_pulse = Animator.StringToHash("Pulse");
    static int s_evade = Animator.StringToHash("Evade");
    static int s_shroud = Animator.StringToHash("Shroud");
    static int s_dead = Animator.StringToHash("Dead");
    static int s_hideSkull = Animator.StringToHash("HideSkull");
    static int s_arrow = Animator.StringToHash("ShowArrow");
    static int s_boosted = Animator.StringToHash("Boosted");
    static int s_elementalGlow = Animator.StringToHash("ElementalGlow");

    static int s_attackValue = Animator.StringToHash("AttackValue");

    public MonsterCardActivatedSkill ActivatedSkill { get { return m_activatedSkill; } }
    public Monster Monster { get { return m_monster; } }
    public Animator Animator { get { return m_animator; } }
    public MonsterDamageNumber DamageNumber { get { return m_damageNumber; } }

    /// <summary>
    /// Clears the dead, hidden-skull and move-counter-reset bools, taking the card out of its dead
    /// look.
    /// </summary>
    public void Reset()
    {
        m_animator.SetBool(s_dead, false);
        m_animator.SetBool(s_hideSkull, false);
        m_animator.SetBool(s_moveCounterReset, false);
    }

    public void Populate(Monster monster, Animator animator, MonsterCardActivatedSkill skillBar)
    {
        // Monster
        m_monster = monster;

        // Animator
        m_animator = animator;

        // MonsterCardActivatedSkill
        m_activatedSkill = skillBar;

        // Set up listeners
        m_monster.Health.HealthChanged += OnHealthChanged;
        m_monster.Health.Died += OnMonsterDied;
        m_monster.Attacker.AttackChargeChanged += OnAttackChargeChanged;
        m_monster.CombatBehaviours.MonsterSilenced += OnMonsterSilenced;

        // Set up passive skill callbacks.
        for (int i = 0; i < m_monster.PassiveSkills.Count; ++i)
        {
            // Each passive skill reports its triggers to OnPassiveSkill, which shows the skill's
            // icon over the card.
            m_monster.PassiveSkills[i].OnPassiveSkillTriggered += this.OnPassiveSkill;
        }

        // Class icons.
        m_classIcon.sprite = m_monster.Graphics.ClassIcon;

        // Portrait - Need one for each card we have into the locators.
        m_elementalColouring.CurrentElement = monster.Element.Identifier;
        // Without a battle portrait asset, the locators stay empty.
        if (m_monster.Graphics.BattlePortrait)
        {
            for (int i = 0; i < m_portraitLocators.Length; i++)
            {
                // A GameObject has only one parent, so each locator needs a separate instance. The
                // false argument keeps the prefab's local layout under the locator.
                GameObject portrait = GameObject.Instantiate(m_monster.Graphics.BattlePortrait);
                portrait.name = "Portrait";
                portrait.transform.SetParent(m_portraitLocators[i].transform, false);
            }
        }

        // Health slider + text
        {
            // Writes the label and fill, and starts the ghost animation when the card is active.
            UpdateHealthText();

            // Reset the ghost
            m_healthGhost = m_healthSlider.fillAmount;
            UpdateHealthBarVisuals();
        }

        // Configure skill bar
        {
            // The skill bar reads Monster back from this card, so m_monster must already be set
            // here.
            m_activatedSkill.Populate(this);
            m_activatedSkill.gameObject.SetActive(true);
        }
    }

    public void SetupDamageNumber(MonsterDamageNumber damageNumber)
    {
        m_damageNumber = damageNumber;
    }

    void Start()
    {
        if (m_monster.PlayerType == Player.Type.Opponent)
        {
            // Set our arrow to the correct way around for opponents..
            Quaternion rotation = Quaternion.AngleAxis(180.0f, Vector3.forward);
            // A half turn about Z flips the arrow for the opponent's side.
            m_arrow.localRotation = rotation;
        }
    }

    /// <summary>
    /// Unsubscribes from the monster so its events stop calling into a destroyed card, and returns
    /// any shown vignette to the pool.
    /// </summary>
    void OnDestroy()
    {
        if (m_monster)
        {
            m_monster.Health.HealthChanged -= OnHealthChanged;
            m_monster.Health.Died -= OnMonsterDied;
            m_monster.CombatBehaviours.MonsterSilenced -= OnMonsterSilenced;

            if (m_monster.Attacker)
            {
                m_monster.Attacker.AttackChargeChanged -= OnAttackChargeChanged;
            }
        }

        if (m_bloodVignette)
        {
            ObjectPool.Instance.Despawn(m_bloodVignette);
        }
    }

    /// <summary>
    /// Reacts only for a human player's card, and only when activating: it advances the move pip,
    /// resets the damage number and redraws the attack power with the remaining-move flag set.
    /// Passing false does nothing.
    /// </summary>
    public void Activate(bool activate)
    {
        if ((m_monster.Definition.Player == Player.Type.Human) && activate)
        {
            m_animator.SetTrigger(s_moveCounterNextPip);

            m_damageNumber.ResetDamageNumber();
            _UpdateDamageText(true);
        }
    }

    public void Defocus(bool defocus)
    {
        m_animator.SetBool(s_defocus, defocus);
    }

    public void HighlightOn()
    {
        m_animator.SetTrigger(s_highlightOn);
    }

    public void HighlightOff()
    {
        m_animator.SetTrigger(s_highlightOff);
    }

    public void Pulse()
    {
        m_animator.SetTrigger(s_pulse);
    }

    public void BoardMatched()
    {
        m_animator.SetTrigger(s_moveCounterNextPip);
    }

    public void Attacked(Monster source, float damage)
    {
    }

    public void SpellDamaged(Monster source, float damage)
    {
    }

    public void Boosted()
    {
        m_animator.SetTrigger(s_boosted);
        m_monster.Effects.MonsterBoosted(m_boost);
    }

    /// <summary>
    /// The text is refreshed only when showing. Hiding just clears the bool, so the last value
    /// stays in the text. The damage is formatted with the "n0" pattern.
    /// </summary>
    public void ToggleAttackDamage(bool show)
    {
        if (show)
        {
            // damage calc
            float damage = m_monster.Stats.CalculatedDamage;
            float boostedDamage = m_monster.Definition.Subtype.Damage * m_monster.Definition.Type.DamageMultiplier;
            // end damage calc
            m_attackText.text = LocalizationUtils.FormatNumber(damage, "n0");
        }
        m_animator.SetBool(s_attackValue, show);
    }

    /// <summary>
    /// A positive amount is a heal. The ghost jumps to the new percentage, so no trailing segment
    /// follows a heal. The heal effect plays, the silence state re-decides the skill lock, and the
    /// card leaves its dead look with the skill bar shown again. Zero or negative amounts only
    /// refresh the text, bar and vignette.
    /// </summary>
    void OnHealthChanged(int amount)
    {
        if (amount > 0)
        {
            m_healthGhost = m_monster.Health.Percentage;
            m_monster.Effects.MonsterHealed(amount);
            SkillCastDisabled(m_monster.CombatBehaviours.Silenced);
            m_animator.SetBool(s_dead, false);
            m_activatedSkill.gameObject.SetActive(true);
        }

        UpdateHealthText();
    }

    public void Evade(bool evade)
    {
        m_animator.SetBool(s_evade, evade);
    }

    public void Shroud(bool shroud)
    {
        m_animator.SetBool(s_shroud, shroud);
    }

    public void HideBloodVignette()
    {
        if (!m_bloodVignette)
            return;
        ObjectPool.Instance.Despawn(m_bloodVignette);
        m_bloodVignette = null;
    }

    /// <summary>
    /// Does nothing while a vignette is already up, so repeated calls spawn only one.
    /// </summary>
    public void ShowBloodVignette()
    {
        if (m_bloodVignette)
            return;
        m_bloodVignette = m_monster.Effects.MonsterLowHealth();
    }

    /// <summary>
    /// Applies the dead look without OnMonsterDied's team check.
    /// </summary>
    public void ForceDeadState()
    {
        m_activatedSkill.Hide();
        m_animator.SetBool(s_dead, true);
        SkillCastDisabled(true);
    }

    /// <summary>
    /// The ghost travels in the x component of _FillGhostParameters. Nothing is written until the
    /// image has its material.
    /// </summary>
    void UpdateHealthBarVisuals()
    {
        if (m_healthSlider.m_actualMaterial == null)
            return;

        m_healthSlider.m_actualMaterial.SetVector("_FillGhostParameters", new Vector4(m_healthGhost, 0, 0, 0));
    }

    /// <summary>
    /// "{0:#,0}" gives grouped whole numbers in the current culture; for example, 12500 and 20000
    /// show as "12,500 / 20,000". MaxHealth is cast to int, dropping any fraction. The ghost
    /// coroutine is started only on an active card, because Unity will not start coroutines on an
    /// inactive one.
    /// </summary>
    void UpdateHealthText()
    {
        // Actual values
        m_healthText.text = string.Format("{0:#,0} / {1:#,0}", m_monster.Health.CurrentHealth, (int)m_monster.Health.MaxHealth);

        // Set it up so the slider lines up nicely with hit targets, if any.
        m_healthSlider.fillAmount = m_monster.Health.Percentage;

        // Blood vignette effect if the player is low on health.
        if (m_monster.Health.CurrentHealth > (0))
        {
            // The vignette appears at 20% fill or below and is removed above 20%, and only while
            // health remains. Example: 150 of 1000 gives 0.15 and spawns it, and healing to 300
            // gives 0.3 and despawns it. At zero health, any existing vignette is left alone here.
            if (m_bloodVignette == null)
            {
                if (m_healthSlider.fillAmount <= 0.2f)
                {
                    m_bloodVignette = m_monster.Effects.MonsterLowHealth();
                }
            }
            else
            {
                if (m_healthSlider.fillAmount > 0.2f)
                {
                    ObjectPool.Instance.Despawn(m_bloodVignette);
                    m_bloodVignette = null;
                }
            }
        }

        // Update ghost
        if (gameObject.activeInHierarchy)
            StartCoroutine(UpdateHPGhostingCoroutine(0.5f));

    }

    /// <summary>
    /// With a later wave the dead look is applied at once. On the last wave the card goes dead only
    /// when no monster on its team is still alive; otherwise it returns unchanged. Going dead locks
    /// the skill, hides the bar and returns the vignette to the pool.
    /// </summary>
    void OnMonsterDied(Health health)
    {
        // don't go into the dead state if the team is not wiped out
        if (SceneSingleton<Battle>.Instance.BattleContext.HasNextWave == false)
        {
            // The list counts as wiped out unless some monster in it has Dead false; an empty list
            // counts as wiped out.
            var otherMonsters = SceneSingleton<Battle>.Instance.GetTeamMonsters(Monster.PlayerType);
            bool isTeamWipedOut = true; // assume team is dead

            // iterate through the active monsters
            foreach (var monster in otherMonsters)
            {
                // if any active monster is alive
                if (monster.Health.Dead == false)
                {
                    // set the flag to indicate its not a wipeout. stop checking.
                    isTeamWipedOut = false;
                    break;
                }
            }

            // if its not a wipe out (the whole team is dead)
            if (isTeamWipedOut == false)
            {
                // bail out
                return;
            }
        }

        m_animator.SetBool(s_dead, true);

        SkillCastDisabled(true);
        m_activatedSkill.Hide();
        if (m_bloodVignette)
        {
            ObjectPool.Instance.Despawn(m_bloodVignette);
            m_bloodVignette = null;
        }
    }

    void OnAttackChargeChanged()
    {
        _UpdateDamageText(true);
    }

    /// <summary>
    /// AttackPower is truncated toward zero, so 57.9 shows as 57. Double strike is flagged when
    /// DoubleStrike is above zero, and the bool is passed through unchanged.
    /// </summary>
    public void _UpdateDamageText(bool updateRemainingMove)
    {
        if (m_damageNumber == null) return;

        int damage = (int)(m_monster.Attacker.AttackPower);

        m_damageNumber.SetDamageNumber(damage, m_monster.CombatBehaviours.DoubleStrike > 0.0f, updateRemainingMove);
    }

    public void ShowDamageText()
    {
        if (m_damageNumber != null)
        {
            // The attack button follows the damage number's CanAttack.
            m_attackButton.SetActive(m_damageNumber.CanAttack);
            _UpdateDamageText(false);
        }
    }

    public void HideDamageText()
    {
        if (m_damageNumber != null)
        {
            m_attackButton.SetActive(false);
            m_damageNumber.Hide();
        }
    }

    public void ResetMoveCounter()
    {
        m_animator.SetTrigger(s_moveCounterReset);
    }

    /// <summary>
    /// The second argument is the bonus minus the truncated attack power. For example, bonusDamage
    /// 300 with AttackPower 120.7 passes 300 and 180.
    /// </summary>
    public void StartFinalBlow(int bonusDamage)
    {
        int damage = (int)(m_monster.Attacker.AttackPower);
        m_damageNumber.StartFinalBlow(bonusDamage, bonusDamage - damage);
    }

    public void UpdateFinalBlowDamageNumber()
    {
        _UpdateDamageText(false);
    }

    public IEnumerator FinalBlowTransition(AnimTweenTarget tween)
    {
        yield return tween.DoTween(m_damageNumber.transform);
    }

    public void FinishFinalBlow()
    {
        m_damageNumber.gameObject.SetActive(false);
    }

    // Callback for when a passive skill has been triggered.
    void OnPassiveSkill(Skills.PassiveSkill skill)
    {
        // Boost passives show no icon popup.
        if (skill.Definition.IsBoost)
            return;

        // A passive counts as the artefact's when the monster has an artefact whose passive skill
        // identifier matches. Its icon then comes from the artefact sprites instead of the skill
        // icons.
        bool isArtefactPassive = m_monster.ArtefactDefinition != null && m_monster.ArtefactDefinition.PassiveSkillDefinition.Identifier == skill.Definition.Identifier;

        SpriteResource icon;
        if (isArtefactPassive)
        {
            icon = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier(m_monster.ArtefactDefinition.Identifier);
        }
        else
        {
            icon = MonsterFactory.Instance.Icons.TryGetLargeIconSkills(skill.Definition);
        }

        if (icon != null)
        {
            StartCoroutine(ShowPasisveFX(icon));
        }
        else
        {
            // Without an icon, both identifiers are logged and no effect is shown.
            Log.Error(string.Format("Could not find passive skill {0} icon: {1}", skill.Definition.Identifier, skill.Definition.IconIdentifier));
        }
    }

    /// <summary>
    /// Waits on the icon's Retain before using it, then dims the card, spawns the pooled effect as
    /// a child with the icon and holds it for two seconds. It then undoes each step in reverse:
    /// despawn, undim, Release.
    /// </summary>
    IEnumerator ShowPasisveFX(SpriteResource icon)
    {
        yield return icon.Retain();
        Defocus(true);
        GameObject go = ObjectPool.Instance.Spawn(m_passiveSkillPrefab);
        PassiveSkillFX passiveSkillFX = go.GetComponent<PassiveSkillFX>();
        passiveSkillFX.SetIcons(icon);

        go.transform.SetParent(transform, false);

        // hacky, should be some sort of flag on a monster
        passiveSkillFX.ApplyOffset(m_monster.PlayerType == Player.Type.Human);

        yield return new WaitForSeconds(2);
        ObjectPool.Instance.Despawn(go);
        Defocus(false);
        icon.Release();

        // If the human is attacking with this monster, its damage number is redrawn without the
        // remaining-move flag.
        if ((SceneSingleton<Battle>.Instance.AttackerPlayer == Player.Type.Human) && SceneSingleton<Battle>.Instance.PlayerMonster == m_monster)
        {
            _UpdateDamageText(false);
        }
    }

    void OnMonsterSilenced(Monster monster, bool silenced)
    {
        // Silencing is handled in SkillCastDisabled
        SkillCastDisabled(silenced);
    }

    public void ShowAttackButton()
    {
        m_attackButton.SetActive(true);
    }

    /// <summary>
    /// If the tutorial injection reports a skipped click, the press is ignored. Otherwise
    /// AttackPressed decides, and only a true result hides the button, informs the damage number
    /// and flashes the card. With no handler attached, nothing happens.
    /// </summary>
    public void OnAttackPressed()
    {
        MM.Log.DebugYellow("OnAttackPressed");
        // NUF Inject
        if (!SceneSingleton<BattleAnimSequences>.Instance.InjectSkipClick())
        {
            if (AttackPressed != null)
            {
                if (AttackPressed(m_monster))
                {
                    m_attackButton.SetActive(false);
                    m_damageNumber.AttackPressed();
                    Flash();
                }
            }
        }
    }

    public void ShowSkillButton()
    {
        // Opponent cards never show the skill button.
        if (m_monster.PlayerType == Player.Type.Opponent)
        {
            return;
        }
        m_skillButton.SetActive(true);
    }

    public void OnSkillPressed()
    {
        MM.Log.DebugYellow("OnSkillPressed");

        // NUF Inject
        if (!SceneSingleton<BattleAnimSequences>.Instance.InjectSkipClick())
        {
            if (SkillPressed != null)
            {
                if (SkillPressed(this))
                {
                    m_skillButton.SetActive(false);
                    m_animator.SetTrigger(s_flash);
                }
            }
        }
    }

    public void HideSkull(bool value)
    {
        m_animator.SetBool(s_hideSkull, value);
    }

    public void ToggleReviveButton(bool value)
    {
        m_reviveButton.SetActive(value);
    }

    public void OnRevivePressed()
    {
        MM.Log.DebugYellow("OnRevivePressed");

        RevivePressed(m_monster);
    }

    /// <summary>
    /// A dead monster or a defocused card plays the no-touch reaction instead. The Defocus bool
    /// read back from the animator serves as the card's touchable state. The card flashes only when
    /// a handler is attached.
    /// </summary>
    public void OnCardPressed()
    {
        MM.Log.DebugYellow("OnCardPressed");
        if (!Monster.Health.Alive || m_animator.GetBool(s_defocus))
        {
            m_animator.SetTrigger(s_noTouch);
        }
        else
        {
            // NUF Inject
            if (!SceneSingleton<BattleAnimSequences>.Instance.InjectSkipClick())
            {
                if (CardPressed != null)
                {
                    m_animator.SetTrigger(s_flash);
                    CardPressed(this);
                }
            }
        }
    }

    /// <summary>
    /// The button shows only when casting is allowed and the selected skill is charged. For
    /// example, an unsilenced monster with an uncharged skill still hides it.
    /// </summary>
    public void SkillCastDisabled(bool disabled)
    {
        m_activatedSkill.SetSkillLock(disabled);
        m_skillButton.SetActive(!disabled && Monster.ActivatedSkills.SelectedSkill.Charged);
    }

    public void Flash()
    {
        m_animator.SetTrigger(s_flash);
    }

    public void ToggleArrow(bool show)
    {
        //  Everyone could do with an arrow, as it's no longer specific; i.e. the attack button.
        m_animator.SetBool(s_arrow, show);
    }

    public void EnableElementalGlow(bool enable)
    {
        m_animator.SetBool(s_elementalGlow, enable);
    }

    /// <summary>
    /// The tooltip opens at the card's screen position as seen by Camera.main, and only when a
    /// tooltip exists.
    /// </summary>
    public void OnCardHeld()
    {
        if (UIMonsterTooltip.Exists)
        {
            // convert world pos to screen point
            UIMonsterTooltip.Instance.Open(new UIMonsterTooltipData(this.Monster, Camera.main.WorldToScreenPoint(gameObject.transform.position)));
        }

    }

    // held button was released
    public void OnReleased()
    {
        if (UIMonsterTooltip.Exists)
        {
            UIMonsterTooltip.Instance.Close();
        }
    }

    // pointer was over held button
    public void OnPointerEnter()
    {
        if (UIMonsterTooltip.Exists)
        {
            UIMonsterTooltip.Instance.UpdateView(new UIMonsterTooltipData(this.Monster, Camera.main.WorldToScreenPoint(gameObject.transform.position)));
        }
    }

    /// <summary>
    /// Lerps the ghost from its starting value toward the fill, and reads the fill again each frame
    /// so a newer change is followed. Example: ghost 0.8, fill 0.5, duration 0.5; after 0.25s the
    /// ghost is 0.65. It then snaps to the fill.
    /// </summary>
    IEnumerator UpdateHPGhostingCoroutine(float duration)
    {
        var startTime = Time.time;
        var endTime = startTime + duration;
        // A zero duration gives infinity here, but the loop never runs because endTime equals
        // startTime.
        float invDuration = 1.0f / duration;

        var startValue = m_healthGhost;
        while (Time.time < endTime)
        {
            var alpha = (Time.time - startTime) * invDuration;
            m_healthGhost = Mathf.LerpUnclamped(startValue, m_healthSlider.fillAmount, alpha);
            UpdateHealthBarVisuals();

            yield return null;
        }

        // Done!
        m_healthGhost = m_healthSlider.fillAmount;
        UpdateHealthBarVisuals();
        yield break;
    }

    /// <summary>
    /// Pooled low-health effect from Effects.MonsterLowHealth, or null when none is shown. Each
    /// place that clears it returns it to the pool first.
    /// </summary>
    GameObject m_bloodVignette;
}
