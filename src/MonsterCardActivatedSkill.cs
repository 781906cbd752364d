/*
 * Shows a monster's selected activated skill on its card. Populate, called from MonsterCard,
 * caches the animator hashes and the property block, picks the selected skill and its small, large
 * and callout resources from the monster's graphics, then draws the charge bars and icon. While
 * the component is enabled, it listens to the skill's charge and activation events and to the
 * monster's clone changes. A clone change swaps the skill it listens to and the resources.
 * Populate must run before any handler or animator hook, since they use the fields it sets.
 */
using System;
using UnityEngine;



using Skills;

public class MonsterCardActivatedSkill : MonoBehaviour
{
    // Monster Card
    MonsterCard m_monsterCard;
    [SerializeField, HeaderAttribute("Elemental Colouring")]
    ElementalColouring m_elementalColouring = null;

    // Activated Skill
    Skills.ActivatedSkill m_activatedSkill;
    [SerializeField, HeaderAttribute("Activated Skill")]
    SpriteRendererResourceLoader m_icon = null;

    // Skill Bar Renderers (shared with clone)
    [SerializeField, HeaderAttribute("Skill Bar")]
    MeshRenderer[] m_bars = null;

    // Animator
    Animator m_animator;

    // Control id
    int m_uvControlID;

    // Animator
    int m_skillReady;
    int m_skillActivate;
    int m_skillLocked;
    int m_skillHide;

    public SpriteRenderer Icon { get { return m_icon.Renderer; } }
    /// <summary>
    /// Exposed so a card whose skill was cloned from this monster can take these resources over;
    /// see OnSkillCloned.
    /// </summary>
    public SpriteResource ActiveSkillIcon { get { return m_activeSkillIcon; } }
    public SpriteResource ActiveSkillIconLarge { get { return m_activeSkillIconLarge; } }
    public GameObjectResource ActiveSkillCallout { get { return m_activeSkillCallout; } }

    public void Populate(MonsterCard monsterCard)
    {
        // _MainTex_ST holds the texture scale in xy and the offset in zw; UpdateSlider writes it
        // per renderer.
        m_uvControlID = Shader.PropertyToID("_MainTex_ST");
        m_skillReady = Animator.StringToHash("SkillReady");
        m_skillActivate = Animator.StringToHash("SkillActivate");
        m_skillLocked = Animator.StringToHash("Locked");
        m_skillHide = Animator.StringToHash("Hide");

        // One block is reused for every bar write.
        m_tmpPropertyBlock = new MaterialPropertyBlock();

        m_monsterCard = monsterCard;
        m_activatedSkill = m_monsterCard.Monster.ActivatedSkills.SelectedSkill;
        m_animator = GetComponent<Animator>();

        MonsterGraphics graphics = m_monsterCard.Monster.Graphics;
        // TryGetValue leaves a resource null when the graphics have no entry for this skill.
        graphics.Activated.TryGetValue(m_activatedSkill, out m_activeSkillIcon);
        graphics.ActivatedLarge.TryGetValue(m_activatedSkill, out m_activeSkillIconLarge);
        graphics.SkillCallout.TryGetValue(m_activatedSkill, out m_activeSkillCallout);

        UpdateSlider();
        UpdateIcon();

        m_elementalColouring.CurrentElement = monsterCard.Monster.Element.Identifier;

        // OnEnable adds the listeners. If the object is inactive before this call, the activation
        // here subscribes with the fields already set.
        gameObject.SetActive(true);
    }

    void OnEnable()
    {
        if (m_monsterCard && m_monsterCard.Monster)
        {
            m_monsterCard.Monster.ActivatedSkills.SkillCloneChanged += OnSkillCloned;
        }

        AddSkillListeners();
    }

    private void AddSkillListeners()
    {
        if (m_activatedSkill)
        {
            m_activatedSkill.SkillStartActivation += OnSkillStartActivated;
            m_activatedSkill.SkillActivated += OnSkillActivated;
            m_activatedSkill.SkillCharged += OnSkillCharged;
            m_activatedSkill.SkillChargeChanged += OnSkillChargeChanged;
            m_activatedSkill.SkillDischarged += OnSkillDischarged;
        }
    }

    private void RemoveSkillListeners()
    {
        if (m_activatedSkill)
        {
            m_activatedSkill.SkillStartActivation -= OnSkillStartActivated;
            m_activatedSkill.SkillActivated -= OnSkillActivated;
            m_activatedSkill.SkillCharged -= OnSkillCharged;
            m_activatedSkill.SkillChargeChanged -= OnSkillChargeChanged;
            m_activatedSkill.SkillDischarged -= OnSkillDischarged;
        }
    }

    /// <summary>
    /// Rebinds to the skill that is now selected. With a target monster, the resources come from
    /// the target card's skill bar; with null, they are looked up again in this monster's graphics.
    /// If nothing is selected, the listeners stay off and nothing is redrawn.
    /// </summary>
    private void OnSkillCloned(Monster targetMonster)
    {
        RemoveSkillListeners();
        m_activatedSkill = m_monsterCard.Monster.ActivatedSkills.SelectedSkill;

        if (targetMonster != null)
        {
            // Re-use the activated skill from the target monster's card, since
            // it knows about the updated activation bonus
            var targetCard = targetMonster.MonstersCard.ActivatedSkill;
            m_activeSkillIcon = targetCard.ActiveSkillIcon;
            m_activeSkillIconLarge = targetCard.ActiveSkillIconLarge;
            m_activeSkillCallout = targetCard.ActiveSkillCallout;
        }
        else
        {
            MonsterGraphics graphics = m_monsterCard.Monster.Graphics;
            graphics.Activated.TryGetValue(m_activatedSkill, out m_activeSkillIcon);
            graphics.ActivatedLarge.TryGetValue(m_activatedSkill, out m_activeSkillIconLarge);
            graphics.SkillCallout.TryGetValue(m_activatedSkill, out m_activeSkillCallout);
        }

        if (m_activatedSkill)
        {
            // Removing first means each handler ends up attached exactly once.
            RemoveSkillListeners();

            AddSkillListeners();

            UpdateSlider();
            UpdateIcon();
        }
    }

    void OnDisable()
    {
        RemoveSkillListeners();

        if (m_monsterCard && m_monsterCard.Monster)
        {
            m_monsterCard.Monster.ActivatedSkills.SkillCloneChanged -= OnSkillCloned;
        }
    }

    //
    // Visuals
    //
    void UpdateSlider()
    {
        // How much energy are we carrying in the skill charge?
        float charge = ((float)m_activatedSkill.CurrentCharge / (float)m_activatedSkill.ChargeAmount);
        MM.Log.DebugGreen("Skill charge: {0}", charge);

        // Update the skill bars
        Vector4 parameters = new Vector4(1.0f, 1.0f, Mathf.Clamp01(charge) * -0.5f, 0.0f);

        // The float casts avoid integer division. The offset is minus half the clamped charge
        // fraction: for example, 3 of 4 gives 0.75 and an offset of -0.375, full gives -0.5 and
        // empty gives 0. Both bars get the same value, so m_bars needs at least two entries.
        m_bars[0].GetPropertyBlock(m_tmpPropertyBlock);
        m_tmpPropertyBlock.SetVector(m_uvControlID, parameters);
        m_bars[0].SetPropertyBlock(m_tmpPropertyBlock);

        m_bars[1].GetPropertyBlock(m_tmpPropertyBlock);
        m_tmpPropertyBlock.SetVector(m_uvControlID, parameters);
        m_bars[1].SetPropertyBlock(m_tmpPropertyBlock);
    }

    void UpdateIcon()
    {
        m_icon.Resource = m_activeSkillIcon;
    }

    //
    // Skill events
    //
    void OnSkillCharged(ActivatedSkill skill)
    {
        // The ready bool stays set until OnSkillActivated clears it, and ShowSkillButton decides
        // by player side.
        m_animator.SetBool(m_skillReady, true);
        m_monsterCard.ShowSkillButton();
    }

    void OnSkillChargeChanged(ActivatedSkill skill, int from, int to)
    {
        UpdateSlider();
    }

    // Activated
    void OnSkillStartActivated(ActivatedSkill skill)
    {
        m_animator.SetTrigger(m_skillActivate);

        m_monsterCard.EnableElementalGlow(true);

        // Update skill bar
        UpdateSlider();
    }

    void OnSkillActivated(ActivatedSkill skill)
    {
        // Not ready anymore
        m_animator.SetBool(m_skillReady, false);

        // Update skill bar
        UpdateSlider();
    }

    void OnSkillDischarged(ActivatedSkill skill)
    {
        // Update skill bar
        UpdateSlider();
        // Update attack damage increase
        if (SceneSingleton<Battle>.Instance.AttackerPlayer == Player.Type.Human)
        {
            // Redraws the card of the human's attacking monster, whichever card this bar belongs
            // to.
            SceneSingleton<Battle>.Instance.PlayerMonster.MonstersCard._UpdateDamageText(false);
        }
    }

    //
    // Animator Hooks
    //
    public void SetSkillLock(bool locked)
    {
        m_animator.SetBool(m_skillLocked, locked);
    }

    public void Hide()
    {
        m_animator.SetTrigger(m_skillHide);
    }

    //
    // Mismanaged
    //
    SpriteResource m_activeSkillIcon;
    /// <summary>
    /// Null when the graphics lack an entry; set by Populate or OnSkillCloned.
    /// </summary>
    SpriteResource m_activeSkillIconLarge;
    GameObjectResource m_activeSkillCallout;

    // Assigned at creation
    MaterialPropertyBlock m_tmpPropertyBlock;
}
