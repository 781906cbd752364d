/*
 * Shows one monster definition as a UI card: portrait, class icon, element tint, level and XP
 * ring, health with a healing timer, info text, tier stars, and one overlay and animator state
 * picked by priority. Populate is the central refresh; it runs when the definition changes while
 * the card is active, in OnEnable, and on PlayerState monster events that match this definition.
 * OnEnable subscribes to those events and OnDisable removes them, clears the loaders, cancels the
 * pending load queue and stops the XP sound. Overlays are pooled instances, swapped only through
 * SetOverlay. PlayLevelUpAnim is a coroutine that fills the XP ring one level at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using MelriLor.UI;


using System;
using MM.Online;
using System.Collections.Generic;

public class MonsterPortrait : MonoBehaviour
{

  /// <summary>
  /// Animator parameter names. ClearAnimStates resets the bool ones. EvoStar is an integer that is
  /// set to -1 when no evolution is available.
  /// </summary>
  private const string SelectedAnimId = "Selected";
  private const string DefendingAnimId = "Defending";
  private const string TrainingAnimId = "Training";
  private const string EvolvedAnimId = "Evolved";
  private const string DeadAnimId = "Dead";
  private const string EvoStarId = "EvoStar";
  private const string TimerSwitchId = "TimerSwitch";
  private const string LowHealthId = "LowHealth";

  public GameObjectResourceLoader Portrait;
  public SpriteResourceLoader Class;

  [SerializeField] private Slider HealthSlider;
  [SerializeField] private Text HealthText;
  [SerializeField] private Text HealingTimerText;
  public Text LevelText;
  public SmartText InfoText;
  public List<Image> TintElementImages;
  protected UITierStars Stars;
  public GameObject New;


    /// <summary>
    /// Per-call switches passed in through SetMonsterAndContext. RefreshState reads them to
    /// suppress raid and death states, and CheckMonsterIsNew reads DisableNewPopup. Reset turns
    /// every switch back off, so all states are allowed again.
    /// </summary>
    [Serializable]
  public struct MonsterPortraitContext
  {
    public bool DisableRaidDefenderState;
    public bool DisableRaidAttackState;
    public bool DisableDeathState;
    public bool DisableNewPopup;

    public void Reset()
    {
      DisableRaidDefenderState = false;
      DisableRaidAttackState = false;
      DisableDeathState = false;
      DisableNewPopup = false;
    }
  }
  /// <summary>
  /// Because this is a struct, SetMonsterAndContext stores a copy of the caller's context.
  /// ClearEvents resets it.
  /// </summary>
  private MonsterPortraitContext m_context = new MonsterPortraitContext();


  [SerializeField] private GameObject m_teamSelectedPrefab;
  [SerializeField] private GameObject m_summonOverlayPrefab;
  [SerializeField] private GameObject m_deadOverlayPrefab;
  [SerializeField] private GameObject m_trainingOverlayPrefab;
  [SerializeField] private GameObject m_teamVaultOverlayPrefab;
  [SerializeField] private GameObject m_evolvedOverlayPrefab;
  /// <summary>
  /// The overlay currently spawned from the pool, or null when there is none. Only SetOverlay
  /// replaces or despawns it.
  /// </summary>
  private GameObject m_overlayInstance;

  /// <summary>
  /// Clicked fires through OnClicked only while the card is not Disabled. InformationClicked fires
  /// through OnHeld whether or not the card is disabled.
  /// </summary>
  public Action<MonsterPortrait> Clicked;
  public Action<MonsterPortrait> InformationClicked;

  public Image DisabledDarkenator;
  [SerializeField] private Image m_experienceRing;
  [SerializeField] private Text m_xpValue;
  [SerializeField] private float m_monsterLevelUpSpeed = 0.3f;

  [Header("Tutorial")]
  [SerializeField] public TutorialObject TutorialEntireCard;

  private Definitions.MonsterDefinition m_monsterDefinition;
  /// <summary>
  /// The setter repopulates only when the reference actually changes and the component is active.
  /// An inactive card is populated later by OnEnable.
  /// </summary>
  public Definitions.MonsterDefinition Monster
  {
    get { return m_monsterDefinition; }
    set
    {
      if (m_monsterDefinition != value)
      {
        m_monsterDefinition = value;
        if (isActiveAndEnabled)
          Populate();
      }
    }
  }

  /// <summary>
  /// Unlike the Monster setter, this repopulates even when the definition is the same reference, so
  /// a new context takes effect straight away.
  /// </summary>
  public void SetMonsterAndContext(Definitions.MonsterDefinition definition, MonsterPortraitContext context)
  {
    m_monsterDefinition = definition;
    m_context = context;

    if (isActiveAndEnabled)
      Populate();
  }

  private bool m_disabled;

  /// <summary>
  /// Setting this also shows or hides the darkening image when one is assigned. It does not touch
  /// the animator.
  /// </summary>
  public bool Disabled
  {
    get
    {
      return m_disabled;
    }
    set
    {
      m_disabled = value;
      if (DisabledDarkenator)
      {
        DisabledDarkenator.gameObject.SetActive(m_disabled);
      }
    }
  }


  private bool m_disableRaidDefenderState;
  /// <summary>
  /// The setter only triggers a repopulate when a monster is assigned and the card is active.
  /// </summary>
  public bool DisableRaidDefenderState
  {
    get
    {
      return m_disableRaidDefenderState;
    }
    set
    {
      m_disableRaidDefenderState = value;
      if (m_monsterDefinition != null && isActiveAndEnabled)
        Populate();
    }
  }
  private UnityEngine.Animator m_animator;
  /// <summary>
  /// Cached in Awake. The getter falls back to GetComponent if it is read before Awake has run.
  /// </summary>
  public Animator Animator
  {
    get
    {
      if (m_animator == null)
        m_animator = GetComponent<Animator>();
      return m_animator;
    }
  }

	private AudioTriggerManager m_audioTriggerManager = null;
	public AudioTriggerManager AudioManager
	{
		get
		{
			if(m_audioTriggerManager == null)
				m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
			return m_audioTriggerManager;
		}
	}

	private AudioTriggerIDs m_audioTriggerIDs = null;
	public AudioTriggerIDs AudioTriggers
	{
		get
		{
			if(m_audioTriggerIDs == null)
				m_audioTriggerIDs = AudioTriggerIDs.Instance;
			return m_audioTriggerIDs;
		}
	}

  /// <summary>
  /// Starting at -1 makes the first UpdateAnimationSwitching call see a new second.
  /// </summary>
  void Awake()
  {
    m_animator = GetComponent<Animator>();
    m_deathTimer = GetComponent<MonsterPortraitDeathTimer>();
    m_lastSecondsSinceEpoch = -1;
  }

  void OnEnable()
  {
    // -1 marks the health as not yet drawn, so the next UpdateHealthText call rewrites the slider
    // and text.
    m_currentHealth = -1;

    if (m_monsterDefinition != null)
    {
      Populate();
    }

    // m_state is kept so that OnDisable unsubscribes from the same instance. The handlers added
    // here must match the removals in OnDisable.
    m_state = PlayerState.Instance;
    if(m_state)
    {
      m_state.Monsters.MonsterEvolved += OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterSummoned += OnMonsterSummoned;
      m_state.Monsters.MonsterTraining += OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterTrainingFinished += OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterUpdated += OnMonsterDefinitionUpdated;
    }

    Badges.MonsterBadgeUpdated += CheckMonsterIsNew;
  }

  void OnDisable()
  {
    // Clearing the loaders and invalidating the queue stops a portrait load that is still pending
    // from landing on a disabled card.
    Portrait.Resource = null;
    Class.Resource = null;

    if (m_resourceQueue != null)
    {
      m_resourceQueue.Invalidate();
    }
    m_resourceQueue = null;

    if(m_state)
    {
      m_state.Monsters.MonsterEvolved -= OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterSummoned -= OnMonsterSummoned;
      m_state.Monsters.MonsterTraining -= OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterTrainingFinished -= OnMonsterDefinitionUpdated;
      m_state.Monsters.MonsterUpdated -= OnMonsterDefinitionUpdated;
    }

    Badges.MonsterBadgeUpdated -= CheckMonsterIsNew;

	  // The XP sound is only stopped when the audio manager singleton exists.
	  if (SceneSingleton<AudioTriggerManager>.Exists)
	  {
		  AudioManager.TriggerAudioStop(this.AudioTriggers.UICard.MonsterXPIncrease);
	  }
  }

  private PlayerState m_state;
  private int m_currentHealth;
  private int m_currentHealthTimeRemaining;
  private long m_lastSecondsSinceEpoch;
  private bool m_ActivateAnimThisUpdate;
  private UITrainingTimer m_trainingTimer;

  /// <summary>
  /// Sets m_ActivateAnimThisUpdate only on the first frame of each new whole server second, counted
  /// from the Unix epoch. For example, frames at 100.2 s and then 100.9 s give false for the second
  /// frame, and 101.0 s gives true.
  /// </summary>
  void UpdateAnimationSwitching()
  {
    if (MM.Online.Services.TimeService == null)
      return;

    TimeSpan serverTime = MM.Online.Services.TimeService.ComputedCurrentServerTime - new System.DateTime(1970,1,1,0,0,0,System.DateTimeKind.Utc);
    long currentSecond = (long)(serverTime.TotalSeconds);
    m_ActivateAnimThisUpdate = m_lastSecondsSinceEpoch != currentSecond;
    m_lastSecondsSinceEpoch = currentSecond;
  }


  void Update()
  {
    UpdateAnimationSwitching();

    // Raid attackers skip the per-frame health refresh.
    if (m_monsterDefinition != null && !m_monsterDefinition.IsRaidAttacker)
    {
      UpdateHealth();
    }
  }

  private void OnMonsterDefinitionUpdated(Definitions.MonsterDefinition definition)
  {
    if (definition == m_monsterDefinition)
    {
      Populate();
    }
  }
  /// <summary>
  /// When this monster is summoned, the evolution popup opens with the summoning flag before the
  /// card repopulates.
  /// </summary>
  private void OnMonsterSummoned(Definitions.MonsterDefinition definition)
  {
    if (definition == m_monsterDefinition)
    {
      // Trigger Summoning Flow Here
      var context = new MonsterEvolutionContext(m_monsterDefinition, true);
      WindowFlow.Instance.Trigger("MonsterEvolutionPopup", context);

      Populate();
    }
  }

  public void OnClicked()
  {
    if (!m_disabled && Clicked != null)
    {
      Clicked(this);
    }
  }

  private CascadedResourceLoader.ResourceLoadQueue m_resourceQueue;

  /// <summary>
  /// Requires a non-null definition. The previous load queue is invalidated first, so a slow load
  /// for an earlier monster cannot overwrite the new portrait. The class icon is assigned directly,
  /// while the portrait goes through the cascaded loader queue. After that the method tints the
  /// card, draws level, health and info text, picks the state, and then sets up the stars and the
  /// evo star.
  /// </summary>
  void Populate()
  {
    if(m_resourceQueue != null)
    {
      m_resourceQueue.Invalidate();
    }

    if (m_monsterDefinition.Payload != null)
    {
      MonsterManifest.MonsterGraphics graphicsGroup = m_monsterDefinition.Payload.GetGraphics(m_monsterDefinition);
      if (graphicsGroup != null)
      {
        Class.Resource = graphicsGroup.ClassIcon;

        m_resourceQueue = new CascadedResourceLoader.ResourceLoadQueue(new CascadedResourceLoader.ResourceLoadEntry[]
        {
          new CascadedResourceLoader.GameObjectResourceLoadEntry(graphicsGroup.SimplePortrait, Portrait)
        });

        CascadedResourceLoader.Instance.AddResourceQueue(m_resourceQueue);
      }
    }
    else
    {
      MM.Log.DebugYellow(string.Format("Could not find payloads for: {0}", m_monsterDefinition));
    }

    TintImages(TintElementImages);

    UpdateMonsterLevel();
    UpdateHealth();
    UpdateInfoText(null);
    RefreshState();

    // Looked up again on every populate. A UITierStars child is expected.
    Stars = gameObject.GetComponentInChildren<UITierStars>();
    Stars.Init(m_monsterDefinition);

    MonsterEvolution.State evolutionState =
MonsterEvolution.GetEvolutionState(m_monsterDefinition);

    // This comes after RefreshState because state changes call ClearAnimStates, which resets
    // EvoStar and the stars. An evolution is available when Evo exists, the shards reach its
    // ShardCount and the monster is not training. For example, Shards 10 with ShardCount 10 sets
    // EvoStar to Evo.Tier, while Shards 9 sets -1.
    bool hasAvailableEvos = m_monsterDefinition.Evo != null &&
          m_monsterDefinition.Shards >= m_monsterDefinition.Evo.ShardCount &&
          evolutionState == MonsterEvolution.State.NotTraining;

    Animator.SetInteger( EvoStarId, hasAvailableEvos
                                        ? m_monsterDefinition.Evo.Tier
                                        : -1);
    if (hasAvailableEvos)
    {
      Stars.SetEvoStarState( m_monsterDefinition.Evo.Tier );
    }
    CheckMonsterIsNew();
  }

  /// <summary>
  /// Also subscribed to Badges.MonsterBadgeUpdated, so any badge change re-checks the New marker.
  /// It stays hidden whenever DisableNewPopup is set.
  /// </summary>
  void CheckMonsterIsNew()
  {
    if (New == null)
      return; 
    bool isNew = false;

    if (!m_context.DisableNewPopup)
    {
      isNew = Badges.MonsterIsNew(m_monsterDefinition);
    }
    New.SetActive(isNew);
  }

  /// <summary>
  /// Replaces only the RGB of each image with the element colour and keeps the image's own alpha.
  /// </summary>
  void TintImages(List<Image> images)
  {
    float r = m_monsterDefinition.Element.Colour.r;
    float g = m_monsterDefinition.Element.Colour.g;
    float b = m_monsterDefinition.Element.Colour.b;

    for (int i = 0; i < images.Count; i++)
    {
      Image image = images[i];
      image.color = new Color(r, g, b, image.color.a);
    }
  }
  /// <summary>
  /// An override from SetLevelInfo takes precedence over the definition. Tier-0 monsters show level
  /// 0. The ring fill is Exp over the level's XPRequired, clamped to 0..1: Exp 150 of 200 gives
  /// 0.75, and Exp 250 gives 1. A zero requirement logs a warning and shows an empty ring.
  /// </summary>
  public void UpdateMonsterLevel()
  {
    if (m_levelInfoOverride != null)
    {
      LevelText.text = m_levelInfoOverride.Level.ToString();
      m_experienceRing.fillAmount = m_levelInfoOverride.ExperienceRatio;
      Animator.SetBool("LevelCapped", m_levelInfoOverride.Capped);
    }
    else if (m_monsterDefinition != null)
    {
      if (m_monsterDefinition.Type.Tier == 0)
      {
        LevelText.text = "0";
      }
      else
      {
        LevelText.text = m_monsterDefinition.Subtype.Level.ToString();
      }

      float xp = m_monsterDefinition.Exp;
      float currentLevelXPRequired = Definitions.MonstersDatabase.Instance.GetLeveling("DEFAULT",m_monsterDefinition.Subtype.Level).XPRequired;

      if (currentLevelXPRequired == 0)
      {
        MelriLor.Core.Log.Warning("Invalid Operation: XPRequired must be larger than Zero.");
        m_experienceRing.fillAmount = 0.0f;
      }
      else
      {
        float experienceProgress = Mathf.Clamp01(xp/currentLevelXPRequired);
        m_experienceRing.fillAmount = experienceProgress;
      }
    }
  }

  /// <summary>
  /// States are checked in priority order and the first match wins: summonable tier-0 with Evo,
  /// raid defender, raid attacker, training, finished training, dead (server health 0), then the
  /// default. Only the summon branch and the default branch leave the card clickable.
  /// </summary>
  public void RefreshState()
  {
    MonsterEvolution.State state = MonsterEvolution.GetEvolutionState(m_monsterDefinition);
    if (m_monsterDefinition.Type.Tier == 0 && m_monsterDefinition.Evo != null)
    {
      SetOverlay(m_summonOverlayPrefab);
      // The summon overlay prefab must carry a MonsterPortraitSummonOverlay component.
      m_overlayInstance.GetComponent<MonsterPortraitSummonOverlay>().Init(m_monsterDefinition);
      
      Disabled = false;
    }
    else if (!m_context.DisableRaidDefenderState && m_monsterDefinition.IsRaidDefender)
    {
      ShowRaidState(true, true);
      Disabled = true;      
    }
    else if (!m_context.DisableRaidAttackState && m_monsterDefinition.IsRaidAttacker)
    {
      ShowRaidState(true, false);
      Disabled = true;      
    }
    else if (state == MonsterEvolution.State.Training)
    {
      ShowTrainingState(true);
      Disabled = true;
    }
    else if (state == MonsterEvolution.State.FinishedTraining)
    {
      ShowEvolvedState(true);
      Disabled = true;
    }
    else if (!m_context.DisableDeathState && OnlineHelper.CurrentServerHealth(m_monsterDefinition) == 0)
    {
      ShowDeadState(true);
      Disabled = true;
    }
    else
    { 
      ShowSelectedState(false);
      Disabled = false;
    }
  }

  /// <summary>
  /// Called by MonsterPortraitDeathTimer when its countdown reaches zero. Resetting the cached
  /// health and timer to -1 forces UpdateHealth to redraw both texts.
  /// </summary>
  public void OnDeathTimerFinished()
  {
    m_dead = false;
    Disabled = m_dead;
    ShowDeadState(m_dead);
    m_currentHealthTimeRemaining = -1;
    m_currentHealth = -1;
    UpdateHealth();
  }

  private MonsterPortraitDeathTimer m_deathTimer;
  private bool m_dead;
  private bool m_lowHealth;

  /// <summary>
  /// The health text and the healing timer text cross-fade. Below max health, and when not a raid
  /// attacker, the health text alpha follows TimerSynch's alpha and the timer text uses one minus
  /// that value; an alpha of 0.3 gives 0.3 and 0.7. At full health the health text alpha is 1 and
  /// the timer is hidden.
  /// </summary>
  void UpdateHealth()
  {
    if (!m_dead)
    {
      int currentHealth = OnlineHelper.CurrentServerHealth(m_monsterDefinition);

      UpdateHealthText(currentHealth);
      UpdateHealingTimerText(currentHealth);

      // Flash up the healing text and flash backt the Health text and the excat duration as the Heal timer says!
      bool state = currentHealth < m_monsterDefinition.MaxHealth &&  !m_monsterDefinition.IsRaidAttacker;
      float remainder = state ? MelriLor.Core.Singleton<TimerSynch>.Instance.m_Alpha : 1f;
      HealthText.color = new Color(HealthText.color.r, HealthText.color.g, HealthText.color.b, remainder);
      HealingTimerText.color = new Color(HealingTimerText.color.r, HealingTimerText.color.g, HealingTimerText.color.b, 1-remainder);
    }

    // Low health means below 90% of max: 850 of 1000 gives 0.85, which is low, and 900 of 1000
    // gives 0.9, which is not. This runs even when m_dead is set.
    m_lowHealth = (float)OnlineHelper.CurrentServerHealth(m_monsterDefinition) / (float)m_monsterDefinition.MaxHealth < 0.9f;
    ShowLowHealthState(m_lowHealth);
  }

  void UpdateHealthText(int currentHealth)
  {
    // The slider and text are rebuilt only when health changes or the text is blank, which avoids
    // formatting strings every frame. The slider holds health as a fraction of max.
    if (m_currentHealth != currentHealth || HealthText.text.Trim().Length == 0)
    {
      m_currentHealth = currentHealth;
      HealthSlider.value = (float)m_currentHealth / (float)m_monsterDefinition.MaxHealth;
      HealthText.text = LocalizationUtils.Format("{0:#,0} / {1:#,0}", m_currentHealth, m_monsterDefinition.MaxHealth);
    }
  }

  /// <summary>
  /// Compares whole seconds clamped at 0, so the text is rebuilt at most once per change of second.
  /// </summary>
  void UpdateHealingTimerText(int currentHealth)
  {
    TimeSpan remainingSpan = OnlineHelper.HealingTimeRemaining(m_monsterDefinition);
    int remainingSeconds = Mathf.Max(0, (int)remainingSpan.TotalSeconds);

    if (m_currentHealthTimeRemaining != remainingSeconds)
    {
      m_currentHealthTimeRemaining = remainingSeconds;
      HealingTimerText.text = remainingSpan.ToReadableString(true);
    }
  }

  public void OnHeld()
  {
    MM.Log.DebugYellow("OnHeld");
    if (InformationClicked != null)
    {
      InformationClicked(this);
    }
  }

  /// <summary>
  /// Every Show* method follows the same pattern: swap the overlay, then change the animator only
  /// if the bool actually flips, clearing the other states first so that only one state bool is on.
  /// Here the vault overlay's SetState receives the defending flag.
  /// </summary>
  public void ShowRaidState(bool show, bool defending)
  {
    SetOverlay(show ? m_teamVaultOverlayPrefab : null);

    if (show)
    {
      MonsterPortraitVaultOverlay overlay = m_overlayInstance.GetComponent<MonsterPortraitVaultOverlay>();
      overlay.SetState(defending);
    }

    if (Animator.GetBool(DefendingAnimId) != show)
    {
      ClearAnimStates();

      Animator.SetBool(DefendingAnimId, show);
    }
  }

  /// <summary>
  /// The Finished subscription is made after SetOverlay, because SetOverlay removes any existing
  /// subscription. Subscribing earlier would be undone at once.
  /// </summary>
  public void ShowTrainingState(bool show)
  {
    if(show)
    {
      SetOverlay(m_trainingOverlayPrefab);

      m_trainingTimer = m_overlayInstance.GetComponentInChildren<UITrainingTimer>();
      // The subscription is removed whenever SetOverlay replaces or clears the overlay.
      m_trainingTimer.Finished += OnTrainingFinished;
    }
    else
    {
      if (m_trainingTimer != null)
      {
        m_trainingTimer.Finished -= OnTrainingFinished;
        m_trainingTimer = null;
      }

      SetOverlay(null);
    }

    if (Animator.GetBool(TrainingAnimId) != show)
    {
      ClearAnimStates();
      
      Animator.SetBool(TrainingAnimId, show);
    }
  }

  /// <summary>
  /// Shown when training is finished, and also directly from OnTrainingFinished when the training
  /// timer completes.
  /// </summary>
  public void ShowEvolvedState(bool show)
  {
    SetOverlay(show ? m_evolvedOverlayPrefab : null);

    if (Animator.GetBool(EvolvedAnimId) != show)
    {
      ClearAnimStates();

      Animator.SetBool(EvolvedAnimId, show);      
    }
  }

  /// <summary>
  /// Shows or hides the dead overlay, and clears the other animator states before flipping Dead.
  /// </summary>
  public void ShowDeadState(bool show)
  {
    MM.Log.DebugYellow("ShowDeadState {0}", show);
    SetOverlay(show ? m_deadOverlayPrefab : null);

    if (Animator.GetBool(DeadAnimId) != show)
    {
      MM.Log.DebugYellow("Animator.SetBool");
      ClearAnimStates();

      Animator.SetBool(DeadAnimId, show);      
      MM.Log.DebugYellow("DeadAnimId {0}", DeadAnimId);
    }
  }

  /// <summary>
  /// LowHealth is not reset by ClearAnimStates, so it can be combined with any other state.
  /// </summary>
  public void ShowLowHealthState(bool show)
  {
    if (Animator.GetBool(LowHealthId) != show)
    {
      Animator.SetBool(LowHealthId, show);
    }
  }

  /// <summary>
  /// Only swaps the overlay and the darkening image. The Selected animator bool is cleared only by
  /// ClearAnimStates.
  /// </summary>
  public void ShowSelectedState(bool show)
  {
    SetOverlay(show ? m_teamSelectedPrefab : null);

    if (DisabledDarkenator)
    {
      DisabledDarkenator.gameObject.SetActive(show);
    }
  }

  /// <summary>
  /// Clears every exclusive state bool, and also resets EvoStar to -1 and the stars' evo star
  /// display.
  /// </summary>
  private void ClearAnimStates()
  {
    MM.Log.DebugYellow("ClearAnimStates");
    Animator.SetBool(DefendingAnimId, false);
    Animator.SetBool(TrainingAnimId, false);
    Animator.SetBool(EvolvedAnimId, false);
    Animator.SetBool(DeadAnimId, false);
    Animator.SetBool(SelectedAnimId, false);
    Animator.SetBool(TimerSwitchId, false);
    Animator.SetInteger(EvoStarId, -1);

    if (Stars != null)
    {
      Stars.ResetEvoStarState();
    }
  }

  /// <summary>
  /// A null filter shows the localized name. Attack is the damage multiplier times the subtype
  /// damage, so 1.5 × 200 shows as 300 after the damage image tag. Critical is converted to a
  /// percentage, so 1.2 × 0.05 × 100 shows as 6%.
  /// </summary>
  public void UpdateInfoText(MonsterFilterData data)
  {
    if (data == null)
    {
      InfoText.text = m_monsterDefinition.LocalizedName;
      return;
    }

    switch (data.DisplayBy)
    {
      case MonsterFilterData.DisplayOptions.Name:
        InfoText.text = m_monsterDefinition.LocalizedName;
        break;

      case MonsterFilterData.DisplayOptions.Attack:
        float damage = m_monsterDefinition.Type.DamageMultiplier * m_monsterDefinition.Subtype.Damage;
        InfoText.text = "<img=damage/>" + LocalizationUtils.FormatNumber(damage, "n0");
        break;
      case MonsterFilterData.DisplayOptions.Defense:
        float armour = m_monsterDefinition.Type.ArmourDamageInverseMultiplier * m_monsterDefinition.Subtype.Armour;
        InfoText.text = "<img=armour/>" + LocalizationUtils.FormatNumber(armour, "n0");
        break;
      case MonsterFilterData.DisplayOptions.Critical:

        float crit = (m_monsterDefinition.Type.CriticalChanceMultiplier * m_monsterDefinition.Subtype.Critical) * 100f;
        InfoText.text = "<img=critical/>" +  LocalizationUtils.FormatNumber(crit, "n") + "%";


        break;
      default:
        InfoText.text = m_monsterDefinition.LocalizedName;
        break;
    }
  }

  /// <summary>
  /// Clearing the override lets UpdateMonsterLevel use the definition again. The fill rises by the
  /// level-up speed times deltaTime on each step. For example, with speed 0.3, a displayed level of
  /// 4 at fill 0.5 and the monster now at level 5 with 40% XP, the ring fills to 1 in about 1.67 s,
  /// wraps to 0, shows level 5, triggers LevelUp and then fills to 0.4. The loop ends when the
  /// recomputed target equals the position.
  /// </summary>
  public IEnumerator PlayLevelUpAnim(MonsterLevelInfo levelUpInfo, long experienceGained)
  {
    m_levelInfoOverride = null;
    m_xpValue.text = LocalizationUtils.Format("+{0:#,0} XP", experienceGained);
    Animator.SetTrigger("GainXP");

    // When nothing visible changed, only the XP text and the GainXP trigger play, with no ring
    // animation or sound.
    if (!levelUpInfo.VisuallyChanged)
    {
      yield break;
    }

    AudioManager.TriggerAudio( AudioTriggers.UICard.MonsterXPIncrease );
    float position = m_experienceRing.fillAmount;
    float target = 0f;
    bool levelUp = false;

    int onScreenLevel = levelUpInfo.Level;
    CalculateTarget(onScreenLevel, out target, out levelUp);

    bool transitioning = true;
    while (transitioning)
    {
      float step = m_monsterLevelUpSpeed * Time.deltaTime;

      position += step;

      if (position >= target)
      {
        position = target;

        //reaching the end
        if (levelUp)
        {
          position = 0f;
          onScreenLevel++;
          LevelText.text = onScreenLevel.ToString( );
          Animator.SetTrigger( "LevelUp" );
        }
        else
        {
          if (levelUpInfo.Capped)
          {
            Animator.SetBool("LevelCapped", true );
          }
        }

        CalculateTarget(onScreenLevel, out target, out levelUp);
        transitioning = (position != target);
      }

      m_experienceRing.fillAmount = position;

      if (transitioning)
      {
        yield return new WaitForFixedUpdate();
      }
    }
    AudioManager.TriggerAudioStop( AudioTriggers.UICard.MonsterXPIncrease );
  }

  /// <summary>
  /// Returns a target of 1 and a level-up when the displayed level differs from the monster's
  /// current level. Otherwise it returns the XP ratio clamped to 0..1.
  /// </summary>
  private void CalculateTarget(int currentLevel, out float target, out bool leveledUp)
  {
    if (currentLevel != Monster.Subtype.Level)
    {
      target = 1f;
      leveledUp = true;
    }
    else
    {
      int levelRequirement = Definitions.MonstersDatabase.Instance.GetLeveling("DEFAULT", this.Monster.Subtype.Level).XPRequired;
      target = Mathf.Clamp((float)Monster.Exp / (float)levelRequirement, 0f, 1f);
      leveledUp = false;
    }
  }

  private void OnTrainingFinished()
  {
    ShowEvolvedState(true);
  }

  /// <summary>
  /// While this is set, UpdateMonsterLevel draws these values instead of the definition's values.
  /// </summary>
  private MonsterLevelInfo m_levelInfoOverride;

  /// <summary>
  /// Passing null clears the override but leaves the shown values in place until the next
  /// UpdateMonsterLevel call.
  /// </summary>
  public void SetLevelInfo(MonsterLevelInfo info)
  {
    m_levelInfoOverride = info;
    if (info != null)
    {
      LevelText.text = info.Level.ToString();
      m_experienceRing.fillAmount = info.ExperienceRatio;
    }
  }

  /// <summary>
  /// The training timer subscription is dropped first because the timer lives on the overlay about
  /// to be despawned. A new overlay is spawned under the tutorial card's parent and placed as the
  /// sibling right after it, so it draws above the card. The animator is rebound after every swap.
  /// </summary>
  private void SetOverlay(GameObject prefab)
  {
    if (m_trainingTimer != null)
    {
      m_trainingTimer.Finished -= OnTrainingFinished;
      m_trainingTimer = null;
    }

    if (m_overlayInstance != null)
    {
      SceneSingleton<ObjectPool>.Instance.Despawn(m_overlayInstance);
    }

    if (prefab != null)
    {
      Transform cardTransform = TutorialEntireCard.transform;
      m_overlayInstance = SceneSingleton<ObjectPool>.Instance.Spawn(prefab, cardTransform.parent, true);

      MM.Log.DebugYellow("SetSiblingIndex " + prefab);
      m_overlayInstance.transform.SetSiblingIndex(cardTransform.GetSiblingIndex() + 1);
    }
    else
    {
      m_overlayInstance = null;
    }

    Animator.Rebind();
  }

  /// <summary>
  /// Detaches both callbacks and the definition, and restores the default disabled flags and
  /// context. It does not repopulate the card or remove the overlay.
  /// </summary>
  public void ClearEvents()
  {
    Clicked = null;
    InformationClicked = null;
    m_monsterDefinition = null;
    m_disableRaidDefenderState = false;
    Disabled = false;
    m_context.Reset();
  }
}
