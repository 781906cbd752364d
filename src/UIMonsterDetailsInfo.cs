/*
 * Drives a monster details card. RefreshDetails takes a UIMonsterDetailsData and fills in health,
 * level and XP, tier stars, potion counts and the heal, level-up and evolve buttons. It runs again
 * whenever PlayerState reports a change to the monster being shown. A refresh cache records the
 * HP, XP and level last displayed, so a changed value is animated from the old number instead of
 * jumping. Update polls server health every frame to show regeneration or a faint countdown.
 * Button clicks start request coroutines that block input, show an error popup on failure and then
 * redraw the affected button or the whole card.
 */
using System.Collections;
using System.Text;
using Definitions;
using MM;
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIMonsterDetailsInfo : MonoBehaviour
{
    /// <summary>
    /// Bool parameters on MonsterInfoAnimator. SetupEvolutionButton switches on the training and
    /// finished ids, and clears them again once the monster is back in the no-evolution state.
    /// </summary>
    private const string EvoTrainingAnimId = "EvoTraining";
    private const string EvoFinishedAnimId = "EvoComplete";
    private const string EvoUpgradeAnimId = "EvoNormal";
    public SpriteResourceLoader Class;
    public LocalizeText Subtype;
    public System.Collections.Generic.List<UITierStar> Stars;
    public UIMonsterDetailsStatUpdater StatUpdater;
    public GameObject SetAsFriend;
    public GameObject ShareButton;

    [Header("Heal")] 
    public Text Health;
    public Text HealthTimer;
    public Animator HealthAnimator;
    public Slider HealthSlider;
    public UberButton HealButton;
    public LocalizeText HealText;
    public ButtonPricingPopulator m_healPricing;
    public GameObject HealPanel;
    public GameObject TotalMedsPanel;
    /// <summary>
    /// The whole-second healing time last written to HealthTimer. It is reset to -1 on every
    /// refresh, so the next AnimateHealthRegen call rewrites the timer text.
    /// </summary>
    private int m_healTimeRemainingSeconds;
    /// <summary>
    /// True while PotionHealMonster is waiting on its request. During that time the per-frame
    /// AnimateHealthRegen does not call RefreshHealButton, so the heal button keeps its loading
    /// indicator.
    /// </summary>
    private bool m_ApplyingHealPotion;
    /// <summary>
    /// Handles of running animation coroutines, where null means none is running. The heal and
    /// level-up coroutines null their own handle when they end, and OnDisable stops and clears all
    /// three. Each animation checks the other's handle before stopping the shared XP-increase
    /// sound, so one cannot cut off the other's sound.
    /// </summary>
    private Coroutine m_LevelUpAnim, m_LevelUpStatAnim, m_HealAnim;

    [Header("Level Up")] 
    public Text Level;
    public Text Xp;
    public GameObject LeagueCap;
    public Slider XpSlider;
    public UberButton LevelUpButton;
    public GameObject m_LevelUpAnimPrefab;
    public GameObject m_LevelParentNode;
    public ButtonPricingPopulator m_levelPricing;
    public GameObject LevelUpPanel;
    public GameObject TotalCurrencyPanel;
    public Text LevelUpText;
    public Text LevelCappedText;
    public Text LevelUnderAttackText;

    [Header("Evolution")] 
    public ButtonPricingPopulator m_evolvePricing;
    public UberButton EvolveButton;
    public GameObject EvolutionTimer;
    public UITrainingTimer TrainingTimer;
    public Animator MonsterInfoAnimator;
    public GameObject EvolutionShardsContainer;
    public SpriteResourceLoader EvolutionShardIcon;
    public SpriteResourceLoader EvolutionShardIconOvercharge;
    public Text EvolutionRequiredShards;
    public Text m_evolveButtonText;
    public GameObject m_overCharge;
    public Text m_overChargeShards;

    [Header("Monster")] 
    public UIMonsterDetailsMonster m_monster;

    [Header("Potions")] 
    public Text HealthPotionValue;
    public Text ExpPotionvalue;
    public TotalCurrencyPopulator TotalHealthPopulator, TotalExpPopulator;

    [Header("Helper")]
    public MonsterDetailHelperPopulator m_helperPopulator;
    
    [Header("Syndicate")]
    public GameObject m_labDefender;
    public Text m_labDefenderText;
    
    [Header("NUF")]
    public TutorialStep m_stepSkipEvolution;
    public TutorialObject m_ownerSkipEvolution;
    public TutorialStep m_stepAfterSkip;
    
    /// <summary>
    /// The monster currently shown. OnMonsterDefinitionUpdated compares incoming definitions to it
    /// by reference, and the evolution coroutines replace it with the object the server returns.
    /// </summary>
    private Definitions.MonsterDefinition m_definition;
    /// <summary>
    /// The data passed to Init. Its Monster is updated after successful evolution requests, so
    /// later RefreshDetails calls draw the new monster.
    /// </summary>
    private UIMonsterDetailsData m_data;
    private PlayerState m_state;
    private AudioTriggerManager m_audioTriggerManager;
    private AudioTriggerIDs m_audioTriggerIDs;
    /// <summary>
    /// Handle of the UpdateSkipTime coroutine, set when the evolve button is drawn in the training
    /// state.
    /// </summary>
    private Coroutine m_updateSkipTimeRoutine;

    /// <summary>
    /// Set while a skip or finish evolution request is in flight. Monster events arriving then are
    /// ignored, and the coroutine refreshes the card itself once the evolution popup has closed.
    /// </summary>
    private bool m_skipAutoRefreshDetails;

    /// <summary>
    /// Health last written to the slider and text. -1 after a refresh forces AnimateHealthRegen to
    /// rewrite both on the next frame.
    /// </summary>
    private int m_currentHealth;
    /// <summary>
    /// Remembers the HP, XP and level last displayed. SetupHealth and SetupLevelAndXp read its
    /// change flags to choose between an animation from the cached values and a direct update.
    /// </summary>
    private UIMonsterDetailsRefreshCache m_refreshcache = new UIMonsterDetailsRefreshCache();
    
    /// <summary>
    /// Caches the audio singletons once. The heal and level-up animations and OnDisable use them to
    /// start and stop the XP-increase sound.
    /// </summary>
    void Start()
    {
        m_audioTriggerManager = SceneSingleton<AudioTriggerManager>.Instance;
        m_audioTriggerIDs = AudioTriggerIDs.Instance;
    }

    /// <summary>
    /// Five PlayerState monster events all feed OnMonsterDefinitionUpdated. m_state is kept so
    /// OnDisable detaches from the same instance it attached to.
    /// </summary>
    public void OnEnable()
    {
        TrainingTimer.Finished += MonsterTrainingFinished;
        
        m_state = PlayerState.Instance;
        if (m_state)
        {
            m_state.Monsters.MonsterEvolved += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterSummoned += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTraining += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTrainingFinished += OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterUpdated += OnMonsterDefinitionUpdated;
        }

        // Cleared on each enable so a heal run that ended early cannot leave the per-frame heal
        // button refresh switched off.
        m_ApplyingHealPotion = false;
    }

    /// <summary>
    /// Detaches every handler attached in OnEnable and stops running animations. It then stops the
    /// looping XP-increase sound, which the stopped animations would otherwise have ended
    /// themselves.
    /// </summary>
    public void OnDisable()
    {
        TrainingTimer.Finished -= MonsterTrainingFinished;

        if (m_state)
        {
            m_state.Monsters.MonsterEvolved -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterSummoned -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTraining -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterTrainingFinished -= OnMonsterDefinitionUpdated;
            m_state.Monsters.MonsterUpdated -= OnMonsterDefinitionUpdated;
        }
        if (m_HealAnim != null)
        {
            StopCoroutine(m_HealAnim);
            m_HealAnim = null;
        }
        if (m_LevelUpAnim != null)
        {
            StopCoroutine(m_LevelUpAnim);
            m_LevelUpAnim = null;
        }
        if (m_LevelUpStatAnim != null)
        {
            StopCoroutine(m_LevelUpStatAnim);
            m_LevelUpStatAnim = null;
        }
        m_audioTriggerManager.TriggerAudioStop(m_audioTriggerIDs.UICard.MonsterXPIncrease);
    }

    /// <summary>
    /// Public entry point; the first display and every later redraw go through RefreshDetails.
    /// </summary>
    public void Init(UIMonsterDetailsData data)
    {
        RefreshDetails(data);
    }

    /// <summary>
    /// Order matters here. The cache is initialised before SetupHealth and SetupLevelAndXp read its
    /// change flags. The two -1 resets make the per-frame health poll rewrite its text. The evolve
    /// button is only configured when buttons are shown, while the heal and level-up buttons are
    /// redrawn last in every case.
    /// </summary>
    private void RefreshDetails(UIMonsterDetailsData data)
    {
        m_data = data;
        m_definition = data.Monster;

        m_refreshcache.Init(m_definition);
        m_currentHealth = -1;
        m_healTimeRemainingSeconds = -1;

        m_monster.Init(m_data);
        StatUpdater.RefreshDetails(m_definition);

        // The subtype name is uppercased to form its localization key.
        Subtype.SetKey(m_definition.Subtype.Subtype.ToUpper());

        SetAsFriend.SetActive(data.ShowButtons);
        ShareButton.SetActive(data.ShowButtons);

        // Reads the class icon from the first tier graphics entry, so TierGraphics must contain at
        // least one entry.
        Class.Resource = m_definition.Payload.TierGraphics[0].ClassIcon;
        HealPanel.gameObject.SetActive(data.ShowButtons);
        LevelUpPanel.gameObject.SetActive(data.ShowButtons);
        TotalCurrencyPanel.gameObject.SetActive(data.ShowButtons);
        EvolveButton.gameObject.SetActive(data.ShowButtons);
        TotalExpPopulator.transform.parent.gameObject.SetActive(data.ShowButtons);
        TotalHealthPopulator.transform.parent.gameObject.SetActive(data.ShowButtons);

        // The raid badge shows for both raid defenders and attackers; the attacker key wins when
        // the monster is an attacker, otherwise IN_RAID is used.
        m_labDefender.SetActive(m_definition.IsRaidDefender || m_definition.IsRaidAttacker);
        m_labDefenderText.SetText(m_definition.IsRaidAttacker ? "IN_RAID_ATTACKER" : "IN_RAID");
        
        m_helperPopulator.Populate(data.Monster);

        SetupHealth();
        SetupLevelAndXp();
        SetupTierInfo();
        if (data.ShowButtons)
        {
            SetupEvolutionButton();
        }

        SetupPlayerPotions();
        RefreshLevelUpButton();
        RefreshHealButton();
    }

    /// <summary>
    /// Reacts only when the event carries the very object on display; events for other monsters are
    /// ignored. It stays silent while a skip or finish evolution request is running.
    /// </summary>
    private void OnMonsterDefinitionUpdated(Definitions.MonsterDefinition definition)
    {
        if (!m_skipAutoRefreshDetails && m_definition == definition)
        {
            RefreshDetails(m_data);
        }
    }

    /// <summary>
    /// The #,0 format inserts group separators, so 1234 health of 5000 reads "1,234 / 5,000" under
    /// a comma-grouping culture.
    /// </summary>
    private void UpdateHealthText(int currentHealth)
    {
        StringBuilder healthText = LocalizationUtils.SharedStringBuilder;
        healthText.AppendFormat("{0:#,0} / {1:#,0}", currentHealth, m_definition.MaxHealth);
        Health.text = healthText.ToString();
    }
    
    /// <summary>
    /// Fills the health bar at MaxHealth points per second, so a full bar takes about one second.
    /// For example, with MaxHealth 1000, going from 200 to 800 takes about 0.6 s. Math.Min clips
    /// the last step so hp lands exactly on hpAfter. If hpAfter is not above hpBefore the loop is
    /// skipped and the final value is set at once.
    /// </summary>
    IEnumerator AnimateSuccessfulHeal(int hpBefore, int hpAfter)
    {
        if (hpAfter > hpBefore)
        {
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.UICard.MonsterXPIncrease);
        }
        float hpIncrementRate = m_definition.MaxHealth / 1.0f;
        float hp = hpBefore;
        while (hp < hpAfter)
        {
            hp += System.Math.Min(hpIncrementRate * Time.deltaTime, hpAfter - hp);

            UpdateHealth((int)hp);
            SetHealthAlpha(1f);
            yield return 0;
        }

        UpdateHealth(hpAfter);
        // Both animations share the XP-increase sound, so it is only stopped here when no level-up
        // animation is still playing.
        if (m_LevelUpAnim == null)
        {
            SceneSingleton<AudioTriggerManager>.Instance.TriggerAudioStop(m_audioTriggerIDs.UICard.MonsterXPIncrease);
        }
        // Records the new HP so the next refresh does not replay this animation.
        m_refreshcache.UpdateHPCache(m_definition);
        m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.MonsterInfo.HealthPotion);
        // While this handle is non-null, AnimateHealthRegen returns early, so the per-frame poll
        // does not fight the animation.
        m_HealAnim = null;
    }
    
    /// <summary>
    /// Crossfades the health number and the timer: alpha 1 shows only the number, 0 shows only the
    /// timer, and values in between blend them with opposite alphas.
    /// </summary>
    void SetHealthAlpha(float healthAlpha)
    {
        Health.color = new Color(Health.color.r, Health.color.g, Health.color.b, healthAlpha);
        HealthTimer.color = new Color(HealthTimer.color.r, HealthTimer.color.g, HealthTimer.color.b, 1f - healthAlpha);
    }

    /// <summary>
    /// Called every frame. A fainted monster (zero health with dead time left) shows only the faint
    /// countdown. Otherwise the slider and text are rewritten only when server health differs from
    /// m_currentHealth, and the timer text only when the whole-second value changes. The slider
    /// uses the range set earlier by UpdateHealth.
    /// </summary>
    void AnimateHealthRegen()
    {
        if (m_HealAnim != null)
        {
            return;
        }
        
        int health = OnlineHelper.CurrentServerHealth(m_definition);
        if (health == 0 && OnlineHelper.DeadTimeRemaining(m_definition).TotalSeconds > 0.0f)
        {
            //show faint timer for speeding dying up
            HealthTimer.text = OnlineHelper.DeadTimeRemaining(m_definition).ToReadableString();
            SetHealthAlpha(0f);
        }
        else
        {
            bool isHealingActive = false;

            if (m_currentHealth != health)
            {
                HealthSlider.value = health;
                UpdateHealthText(health);
                m_currentHealth = health;
            }

            int remainingSeconds = (int)OnlineHelper.HealingTimeRemaining(m_definition).TotalSeconds;
            if (m_healTimeRemainingSeconds != remainingSeconds)
            {
                HealthTimer.text = OnlineHelper.HealingTimeRemaining(m_definition).ToReadableString();
                m_healTimeRemainingSeconds = remainingSeconds;
            }

            // Below max health, the number and timer take their alpha from TimerSynch so they
            // pulse in step with other synced timers. At max health the number is shown fully.
            isHealingActive = m_currentHealth < m_definition.MaxHealth;
            float healthAlpha = isHealingActive ? TimerSynch.Instance.m_Alpha : 1f;
            SetHealthAlpha(healthAlpha);
        }

        if (!m_ApplyingHealPotion)
        {
            RefreshHealButton();
        }
    }

    /// <summary>
    /// Raid attackers skip the regeneration poll, so their health stays as SetupHealth last drew
    /// it.
    /// </summary>
    void Update()
    {
        if (m_definition != null && !m_definition.IsRaidAttacker)
        {
            AnimateHealthRegen();
        }
    }

    /// <summary>
    /// Sets the slider range to 0..MaxHealth before the value so the value is not clamped to a
    /// stale maximum. It records m_currentHealth so the regen poll sees no change.
    /// </summary>
    void UpdateHealth(int health)
    {
        m_currentHealth = health;
        HealthSlider.minValue = 0;
        HealthSlider.maxValue = m_definition.MaxHealth;
        HealthSlider.value = m_currentHealth;

        UpdateHealthText(m_currentHealth);
    }
    
    /// <summary>
    /// With HP unchanged, any running heal animation and its sound are stopped and health, level
    /// and XP are written straight from the definition. With HP changed and no animation running,
    /// health animates from the cached HP to the definition's Health. If an animation is already
    /// running, it keeps heading to its original target.
    /// </summary>
    void SetupHealth()
    {
        if (!m_refreshcache.HPChanged)
        {
            if (m_HealAnim != null)
            {
                StopCoroutine(m_HealAnim);
                m_audioTriggerManager.TriggerAudioStop(m_audioTriggerIDs.UICard.MonsterXPIncrease);
                m_HealAnim = null;
            }
            UpdateHealth(OnlineHelper.CurrentServerHealth(m_definition));
            int xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", m_definition.Subtype.Level).XPRequired;
            UpdateLevel(m_definition.Subtype.Level);
            UpdateXP(m_definition.Exp, xpRequired);
            m_refreshcache.UpdateHPCache(m_definition);
        }
        else if (m_HealAnim == null)
        {
            m_HealAnim = StartCoroutine(AnimateSuccessfulHeal(m_refreshcache.HP, m_definition.Health));
        }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads (alliance under attack and raid
    /// defender) or raid attacker. Only then is LevelCappedRaid checked. When it holds, the XP text
    /// is swapped for the league cap marker and the bar is emptied.
    /// </summary>
    void UpdateXP(int exp, int expRequired)
    {
        if (PlayerState.Instance.Alliance.IsUnderAttack && m_definition.IsRaidDefender || m_definition.IsRaidAttacker)
        {
            if (m_definition.LevelCappedRaid)
            {
                Xp.gameObject.SetActive(false);
                LeagueCap.SetActive(true);
                XpSlider.value = 0;
                return;
            }
        }
        Xp.gameObject.SetActive(true);
        LeagueCap.SetActive(false);
            
        StringBuilder xpText = LocalizationUtils.SharedStringBuilder;
        // For example, 1500 of 2000 renders as "1,500 / 2,000 " followed by the translated XP word
        // in lower case.
        xpText.AppendFormat("{0:#,0} / {1:#,0} {2}", exp, expRequired, Localization.Instance.Translate("XP").ToLower());
        Xp.text = xpText.ToString();

        XpSlider.minValue = 0;
        XpSlider.maxValue = expRequired;
        XpSlider.value = exp;
        XpSlider.interactable = false;
    }

    /// <summary>
    /// Redraws XP from the definition against the requirement of its current level.
    /// </summary>
    void UpdateXP()
    {
        int xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", m_definition.Subtype.Level).XPRequired;
        
        UpdateXP(m_definition.Exp, xpRequired);
    }
    
    void UpdateLevel(int level)
    {
        Level.text = level.ToString();
    }


    /// <summary>
    /// With level and XP unchanged, any running level-up and stat animations are stopped and values
    /// are written directly. With a change, the animation normally starts from the cached XP and
    /// level.
    /// </summary>
    void SetupLevelAndXp()
    {
        if (!m_refreshcache.XPOrLevelChanged)
        {
            if (m_LevelUpAnim != null)
            {
                StopCoroutine(m_LevelUpAnim);
                m_audioTriggerManager.TriggerAudioStop(m_audioTriggerIDs.UICard.MonsterXPIncrease);
                m_LevelUpAnim = null;
            }
            if (m_LevelUpStatAnim != null)
            {
                StopCoroutine(m_LevelUpStatAnim);
            }
            int xpRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", m_definition.Subtype.Level).XPRequired;
            UpdateLevel(m_definition.Subtype.Level);
            UpdateXP(m_definition.Exp, xpRequired);
            m_refreshcache.UpdateLevelXPCache(m_definition);
        }
        else
        {
            int xpFrom = m_refreshcache.XP;
            int levelFrom = m_refreshcache.level;
            int xpTo = m_definition.Exp;
            int levelTo = m_definition.Subtype.Level;
            // If a level-up animation is still playing, the new one starts from what is on screen,
            // the slider value and the Level text, so the bar does not jump back. This parse
            // relies on UpdateLevel having written a plain integer.
            if (m_LevelUpAnim != null)
            {
                StopCoroutine(m_LevelUpAnim);
                xpFrom = (int)XpSlider.value; 
                levelFrom = System.Convert.ToInt32(Level.text);
            }
            if (m_LevelUpStatAnim != null)
            {
                StopCoroutine(m_LevelUpStatAnim);
            }

            m_LevelUpAnim = StartCoroutine(AnimateSuccessfulLevelUp(xpFrom, xpTo, levelFrom, levelTo));
        }
    }

    /// <summary>
    /// Shows the player's health and XP potion counts from the inventory, each prefixed with "x "
    /// and formatted with n0 grouping.
    /// </summary>
    void SetupPlayerPotions()
    {
        var playerService = OnlineServiceManager.Instance.GetService<PlayerService>();

        HealthPotionValue.text = string.Format("x {0}",
            LocalizationUtils.FormatNumber(playerService.Player.Inventory.HealthPotions, "n0"));

        ExpPotionvalue.text = string.Format("x {0}",
            LocalizationUtils.FormatNumber(playerService.Player.Inventory.MonsterXpPotions, "n0"));
    }

    void SetupTierInfo()
    {
        SetupTierStars();
    }

    /// <summary>
    /// Each star initialises itself from the current definition.
    /// </summary>
    void SetupTierStars()
    {
        Stars.ForEach((star) => star.Init(m_definition));
    }

    /// <summary>
    /// Raid lockout comes first, using the same condition as UpdateXP: the button goes inactive,
    /// the price is hidden and the label names the raid role. Otherwise the label is REVIVE at zero
    /// server health and HEAL above it. The boost state then decides the button, and states other
    /// than Max and BoostAvailable leave the button as it was.
    /// </summary>
    void RefreshHealButton()
    {
        if (PlayerState.Instance.Alliance.IsUnderAttack && m_definition.IsRaidDefender || m_definition.IsRaidAttacker)
        {
            m_healPricing.PricingButtonType = HealButton.ButtonState = ButtonType.Inactive;
            m_healPricing.gameObject.SetActive(false);
            HealText.SetKey(m_definition.IsRaidDefender ? "IN_RAID" : "IN_RAID_ATTACKER");
            return;
        }
        
        string priceType, currency;
        int priceAmount;

        MonsterBoost.State state = MonsterBoost.GetHealthState(m_definition);
        if (OnlineHelper.CurrentServerHealth(m_definition) == 0)
        {
            HealText.SetKey("REVIVE");
        }
        else
        {
            HealText.SetKey("HEAL");
        }

        switch (state)
        {
            case MonsterBoost.State.Max:
                m_healPricing.PricingButtonType = HealButton.ButtonState = ButtonType.Inactive;
                m_healPricing.gameObject.SetActive(false);
                break;
            case MonsterBoost.State.BoostAvailable:

                priceType = string.Empty;
                currency = string.Empty;
                priceAmount = 0;

                // Fills currency, price type and amount through ref. The currency (not the price
                // type) selects which total is shown beside the button.
                MonsterBoost.GetRequiredHealPricing(m_definition, ref currency, ref priceType, ref priceAmount);

                m_healPricing.PricingButtonType = HealButton.ButtonState = ButtonType.CTA;

                m_healPricing.PriceType = priceType;
                m_healPricing.PriceQuantity = priceAmount;
                // The price is shown when it is positive or when premium currency is required, so
                // a zero-cost premium price still appears.
                m_healPricing.gameObject.SetActive(priceAmount > 0 || m_healPricing.RequiresPremiumCurrency);

                PricingDefinition currencyType = PricingDatabase.Instance.GetDefinition(currency);
                TotalHealthPopulator.UpdateTotalCurrency(currencyType);
                break;
        }
    }

    /// <summary>
    /// Mirrors RefreshHealButton for XP potions. The raid lockout shows LevelUnderAttackText in
    /// place of the other two labels, and outside raids exactly one of LevelUpText and
    /// LevelCappedText is visible for the Max and BoostAvailable states.
    /// </summary>
    void RefreshLevelUpButton()
    {
        if (PlayerState.Instance.Alliance.IsUnderAttack && m_definition.IsRaidDefender || m_definition.IsRaidAttacker)
        {
            LevelUpText.gameObject.SetActive(false);
            LevelCappedText.gameObject.SetActive(false);
            LevelUnderAttackText.gameObject.SetActive(true);
            LevelUnderAttackText.SetText(m_definition.IsRaidAttacker ? "IN_RAID_ATTACKER" : "IN_RAID");
            m_levelPricing.PricingButtonType = LevelUpButton.ButtonState = ButtonType.Inactive;
            m_levelPricing.gameObject.SetActive(false);
            return;
        }
        LevelUnderAttackText.gameObject.SetActive(false);
        
        MonsterBoost.State state = MonsterBoost.GetExpState(m_definition);
        LevelUpText.gameObject.SetActive(state == MonsterBoost.State.BoostAvailable);
        LevelCappedText.gameObject.SetActive(state == MonsterBoost.State.Max);
        switch (state)
        {
            case MonsterBoost.State.Max:
                m_levelPricing.PricingButtonType = LevelUpButton.ButtonState = ButtonType.Inactive;
                m_levelPricing.gameObject.SetActive(false);
                break;
            case MonsterBoost.State.BoostAvailable:

                string levelUpPriceType = string.Empty;

                int levelUpPriceAmount = 0;

                MonsterBoost.GetRequiredLevelUpPricing(m_definition, ref levelUpPriceType, ref levelUpPriceAmount);

                m_levelPricing.PricingButtonType = LevelUpButton.ButtonState = ButtonType.CTA;

                m_levelPricing.PriceType = levelUpPriceType;
                m_levelPricing.PriceQuantity = levelUpPriceAmount;
                // Unlike the heal price, the level-up price is shown only when the amount is
                // positive. Its price type also doubles as the currency key for the total.
                m_levelPricing.gameObject.SetActive((levelUpPriceAmount > 0));

                PricingDefinition currencyType = PricingDatabase.Instance.GetDefinition(levelUpPriceType);
                TotalExpPopulator.UpdateTotalCurrency(currencyType);

                break;
        }
    }

    /// <summary>
    /// Raid lockout comes first. A monster at exactly the maximum allowed tier loses the evolve
    /// button and shows its shard count as overcharge instead. Otherwise the evolution state picks
    /// among ready-or-collecting, training, finished or none. Each branch sets the button type,
    /// price, label, timer, heal panel and animator flags.
    /// </summary>
    void SetupEvolutionButton()
    {
        if (PlayerState.Instance.Alliance.IsUnderAttack && m_definition.IsRaidDefender || m_definition.IsRaidAttacker)
        {
            m_evolveButtonText.enabled = true;
            m_evolveButtonText.SetText(m_definition.IsRaidAttacker ? "IN_RAID_ATTACKER" : "IN_RAID"); 
            m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.Inactive;
            m_evolvePricing.gameObject.SetActive(false);
            EvolutionShardsContainer.SetActive(false);
            m_overCharge.SetActive(false);
            return;
        }
            
        int tier = m_definition.Type.Tier;
        if (tier == MonstersDatabase.Instance.GetMaxTierAllowed())
        {
            EvolveButton.gameObject.SetActive(false);
            m_evolvePricing.gameObject.SetActive(false);
            EvolutionTimer.gameObject.SetActive(false);

            m_overCharge.SetActive(true);
            m_overChargeShards.text = m_definition.Shards.ToString();
            EvolutionShardIconOvercharge.Resource = GameManifest.Instance.Monsters.GetMonster(m_definition.MonsterIdentifier).ShardIcon;
            return;
        }

        MonsterEvolution.State state = MonsterEvolution.GetEvolutionState(m_definition);

        EvolutionShardsContainer.SetActive(false);
        m_overCharge.SetActive(false);

        if (state == MonsterEvolution.State.None)
        {
            m_evolveButtonText.SetText("EVOLVE");
            bool canEvolve = MonsterEvolution.ReadyToEvolve(m_definition);
            // Raid defenders and attackers cannot start evolving even when shards suffice. This
            // also covers a defender whose alliance is not under attack, which the lockout above
            // lets through.
            if (m_definition.IsRaidDefender || m_definition.IsRaidAttacker)
            {
                canEvolve = false;
            }
            m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = canEvolve ? ButtonType.CTA : ButtonType.Inactive;
            m_evolvePricing.PriceType = "init_evo";
            m_evolvePricing.PriceQuantity = m_definition.Evo.Cost;

            // When evolution is not possible, the price is replaced by shard progress, for example
            // "30 / 50" for 30 owned of 50 required.
            EvolutionShardsContainer.SetActive(!canEvolve);
            m_evolvePricing.gameObject.SetActive(canEvolve);
            m_evolveButtonText.enabled = canEvolve;

            if (!canEvolve)
            {
                EvolutionShardIcon.Resource = GameManifest.Instance.Monsters.GetMonster(m_definition.MonsterIdentifier).ShardIcon;
                EvolutionRequiredShards.text = string.Format("{0} / {1}", m_definition.Shards, m_definition.Evo.ShardCount);
            }
            HealPanel.gameObject.SetActive(true);
            EvolutionTimer.gameObject.SetActive(false);
            // Each animator flag is only reset if it is set, so the animator is not written to
            // needlessly.
            if (MonsterInfoAnimator.GetBool(EvoTrainingAnimId)) MonsterInfoAnimator.SetBool(EvoTrainingAnimId, false);
            if (MonsterInfoAnimator.GetBool(EvoFinishedAnimId)) MonsterInfoAnimator.SetBool(EvoFinishedAnimId, false);

        }
        else if (state == MonsterEvolution.State.Training)
        {
            m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.CTA;
            m_evolveButtonText.SetText("EVOLVE_FINISH_NOW");
            m_evolveButtonText.enabled = true;
            m_evolvePricing.PriceType = "skip_evo";
            m_evolvePricing.gameObject.SetActive(true);
            TrainingTimer.SetEndDate(m_definition.TrainingFinishTime);
            // The skip price depends on the minutes left on the timer, so the end date is set
            // before the price is computed. UpdateSkipTime then recomputes it every second.
            m_evolvePricing.PriceQuantity = m_definition.Evo.CalculateSkipCost(TrainingTimer.RemainingTime.TotalMinutes);
            m_updateSkipTimeRoutine = StartCoroutine(UpdateSkipTime());
            EvolutionTimer.gameObject.SetActive(true);
            HealPanel.gameObject.SetActive(false);
            MonsterInfoAnimator.SetBool(EvoTrainingAnimId, true);
        }
        else if (state ==  MonsterEvolution.State.FinishedTraining)
        {
            m_evolveButtonText.SetText("EVOLVE_UPGRADE");
            m_evolvePricing.gameObject.SetActive(false);
            m_evolveButtonText.enabled = true;
            EvolutionTimer.gameObject.SetActive(false);
            m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.CTA;
            HealPanel.gameObject.SetActive(false);
            MonsterInfoAnimator.SetBool(EvoFinishedAnimId, true);
        }
        else
        {
            EvolutionTimer.gameObject.SetActive(false);
            m_evolvePricing.gameObject.SetActive(false);
            m_evolveButtonText.enabled = false;
        }
    }

    /// <summary>
    /// Waits one second before each update, so the price set by SetupEvolutionButton stands for the
    /// first second. It recomputes only while the monster is still training, and ends once the
    /// timer reaches zero.
    /// </summary>
    IEnumerator UpdateSkipTime()
    {
        while(TrainingTimer.RemainingTime.TotalSeconds > 0)
        {
            yield return new WaitForSeconds (1.0f);
            
            MonsterEvolution.State state = MonsterEvolution.GetEvolutionState(m_definition);
            if (state == MonsterEvolution.State.Training)
            {
                m_evolvePricing.PriceQuantity = m_definition.Evo.CalculateSkipCost(TrainingTimer.RemainingTime.TotalMinutes);
            }
        }
    }
    
    /// <summary>
    /// Dispatches on the current evolution state. A training skip that needs premium currency the
    /// player cannot afford opens the store with an out-of-resource context instead of sending a
    /// request.
    /// </summary>
    public void EvolveClicked()
    {
        MonsterEvolution.State state = MonsterEvolution.GetEvolutionState(m_definition);

        if (state == MonsterEvolution.State.None) 
        {
            StartCoroutine(BeginTraining());
        }
        else if (state == MonsterEvolution.State.Training)
        {
            if (m_evolvePricing.RequiresPremiumCurrency && !m_evolvePricing.CanAfford)
            {
                var context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
                WindowFlow.Instance.Trigger<StoreScreenContext>("Store", context);
            }
            else
            {
                StartCoroutine(SkipTraining());
            }
        }
        else if (state == MonsterEvolution.State.FinishedTraining)
        {
            StartCoroutine(FinishTraining());
        }
    }

    /// <summary>
    /// Only acts when a heal boost is available. Unaffordable premium pricing leads to the store,
    /// as in EvolveClicked.
    /// </summary>
    public void HealClicked()
    {
        // not logging nuf_healed as it could be funnel_healed
        MonsterBoost.State state = MonsterBoost.GetHealthState(m_definition);

        if (state == MonsterBoost.State.BoostAvailable)
        {
            if (m_healPricing.RequiresPremiumCurrency && !m_healPricing.CanAfford)
            {
                var context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
                WindowFlow.Instance.Trigger<StoreScreenContext>("Store", context);
            }
            else
            {
                StartCoroutine(PotionHealMonster(m_definition));
            }
        }
    }

    /// <summary>
    /// No affordability check is made here; PotionLevelUp relies on the request's result and shows
    /// its error popup.
    /// </summary>
    public void LevelUpClicked()
    {
        MonsterBoost.State state = MonsterBoost.GetExpState(m_definition);

        if (state == MonsterBoost.State.BoostAvailable)
        {
            StartCoroutine(PotionLevelUp(m_definition));
        }
    }

    /// <summary>
    /// The flag pauses the per-frame heal button refresh while the loading indicator shows. On
    /// failure the error popup is waited on before the flag is cleared and the button redrawn. The
    /// health display is not touched here.
    /// </summary>
    public IEnumerator PotionHealMonster(Definitions.MonsterDefinition definition)
    {
        m_ApplyingHealPotion = true;

        HealButton.ShowLoading();
        SceneSingleton<RequestBlockerScreen>.Instance.Show();
        
        var healRequest = MM.Online.Requests.Potion.HealMonster(definition);
        yield return healRequest;
        
        if (!healRequest.IsSuccessful)
        {
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(healRequest);
        }

        m_ApplyingHealPotion = false;

        HealButton.HideLoading();

        RefreshHealButton();

        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
    }

    /// <summary>
    /// Walks every level from levelBefore to levelAfter inclusive, filling the bar at that level's
    /// requirement per second. The first level fills from XPBefore, middle levels from 0 to full,
    /// and the last to XPAfter. For example, level 3 at 400 XP to level 5 at 200 XP fills 3 from
    /// 400 to full, 4 from 0 to full, then 5 from 0 to 200.
    /// </summary>
    IEnumerator AnimateSuccessfulLevelUp(int XPBefore, int XPAfter, int levelBefore, int levelAfter)
    {
        bool statsUpdated = false;
        if (levelAfter > levelBefore || XPAfter > XPBefore)
        {
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.UICard.MonsterXPIncrease);
        }

        int levelUpCount = levelAfter - levelBefore;
        for (int lvl = levelBefore; lvl <= levelAfter; ++lvl)
        {
            // Each newly reached level spawns the optional level-up effect and shows the new
            // number. The stat animation starts only once, with the total number of levels gained.
            if (lvl != levelBefore)
            {
                if (m_LevelUpAnimPrefab)
                {
                    GameObject lanim = GameObject.Instantiate(m_LevelUpAnimPrefab);
                    lanim.transform.SetParent(m_LevelParentNode.transform, false);    
                }
                UpdateLevel(lvl);
                
                if (!statsUpdated)
                {
                    m_LevelUpStatAnim = StartCoroutine(StatUpdater.AnimateToNewValues(levelUpCount));
                    statsUpdated = true; 
                }
                yield return 0;
            }

            int lvlXPRequired = MonstersDatabase.Instance.GetLeveling("DEFAULT", lvl).XPRequired;
            int targetXP = lvl != levelAfter ? lvlXPRequired : XPAfter; 
            int fromXP = lvl == levelBefore ? XPBefore : 0;

            float xpIncrementRate = lvlXPRequired / 1.0f;
            float xp = fromXP;
            while (xp < targetXP)
            {
                xp += System.Math.Min(xpIncrementRate * Time.deltaTime, targetXP - xp);
            
                UpdateXP((int)xp, lvlXPRequired);
                yield return 0;
            }

        }

        // Ends on the definition's real values in case the loop was skipped, for example when XP
        // dropped within the same level. It then caches them so the next refresh does not replay
        // the animation.
        UpdateXP();
        UpdateLevel(levelAfter);
        if (m_HealAnim == null)
        {
            SceneSingleton<AudioTriggerManager>.Instance.TriggerAudioStop(m_audioTriggerIDs.UICard.MonsterXPIncrease);
        }
        m_refreshcache.UpdateLevelXPCache(m_definition);
        m_LevelUpAnim = null;
    }
    
    /// <summary>
    /// On success it plays the XP potion sound and, during the third-battle tutorial, tracks the
    /// funnel step and closes the tutorial view. Failure shows the error popup and waits for it.
    /// The button and input blocker are restored in both cases.
    /// </summary>
    public IEnumerator PotionLevelUp(Definitions.MonsterDefinition definition)
    {
        LevelUpButton.ShowLoading();
        SceneSingleton<RequestBlockerScreen>.Instance.Show();
        
        var levelUpRequest = MM.Online.Requests.Potion.BoostExpMonster(definition);
        yield return levelUpRequest;
        if (levelUpRequest.IsSuccessful)
        {
            m_audioTriggerManager.TriggerAudio(m_audioTriggerIDs.MonsterInfo.XPPotion);
            if (NUF.ThirdBattle())
            {
                Funnel.Track("nuf_level_up");
                SceneSingleton<TutorialView>.Instance.Finish();
            }
        }
        else
        {
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(levelUpRequest);
        }

        LevelUpButton.HideLoading();
        RefreshLevelUpButton();
        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
    }

    /// <summary>
    /// Saves the button type, shows loading, checks affordability and sends the training request.
    /// On success the shown definition is replaced by the returned training monster, and the
    /// seventh-battle tutorial advances to its skip-evolution step. The saved type is restored,
    /// then SetupEvolutionButton redraws from the new state.
    /// </summary>
    public IEnumerator BeginTraining()
    {
        ButtonType oldState = EvolveButton.ButtonState; 
        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.Loading;
        
        if (MonsterEvolution.CanAffordTraining(m_definition))
        {
            m_evolveButtonText.SetText("EVOLVE_LOADING");

            TrainMonsterRequest request = Training.TrainMonster(m_definition);
            yield return request;

            if (request.IsSuccessful)
            {
                m_definition = request.TrainingMonster;
                m_data.Monster = request.TrainingMonster;
                if (NUF.SeventhBattle() && NUF.SamHaimIsTraining())
                {
                    SceneSingleton<TutorialView>.Instance.Finish();
                    TutorialManager.ExecuteStep(m_stepSkipEvolution, m_ownerSkipEvolution);
                }
            }
            else
            {
                Log.Debug("MD | BeginTraining() Request failed.");
                yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
            }
        }
        else
        {
            MMError.LaunchPopup(MM.ErrorType.CannotAfford);
        }
        
        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = oldState;
        SetupEvolutionButton();
    }

    /// <summary>
    /// The remaining seconds and evolution popup context are captured from the pre-skip monster
    /// before the request replaces it. Auto-refresh is suppressed during the request. On success
    /// the trained monster is tracked with that time, the after-skip tutorial step runs once, and
    /// the evolution popup is opened. The card refreshes only after the popup has become active and
    /// then exited.
    /// </summary>
    public IEnumerator SkipTraining()
    {
        ButtonType oldState = EvolveButton.ButtonState;
        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.Loading;
        
        if (MonsterEvolution.CanAffordToSkipTraining(m_definition))
        {
            m_evolveButtonText.SetText("EVOLVE_LOADING");
            SceneSingleton<RequestBlockerScreen>.Instance.Show();

            m_skipAutoRefreshDetails = true;
            
            double secondsLeft = TrainingTimer.RemainingTime.TotalSeconds;
            MonsterEvolutionContext evoContext = new MonsterEvolutionContext(m_definition, true);
            
            PurchaseTrainingMonster request = Training.PurchaseTrainingMonster(m_definition);
            yield return request;

            m_skipAutoRefreshDetails = false;
            SceneSingleton<RequestBlockerScreen>.Instance.Hide();
            if (request.IsSuccessful)
            {
                m_definition = request.TrainedMonster;
                m_data.Monster = request.TrainedMonster;
                
                Tracking.Evo(m_definition, true, (int)secondsLeft);

                if (SceneSingleton<TutorialView>.Instance.Viewing && NUF.SeventhBattle() && !m_stepAfterSkip.Executed)
                {
                    SceneSingleton<TutorialView>.Instance.Finish();
                    TutorialManager.ExecuteStep(m_stepAfterSkip);
                }

                State state = WindowFlow.Instance.Trigger<MonsterEvolutionContext>("MonsterEvolutionPopup", evoContext);

                yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
                yield return new WaitUntil(() => state.StateHasExited);
                RefreshDetails(m_data);
            }
            else
            {
                Log.Debug("MD | SkipTraining() Request failed.");
                yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
            }
        }
        else
        {
            MMError.LaunchPopup(MM.ErrorType.CannotAfford);
        }
        
        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = oldState;
        SetupEvolutionButton();
    }
    
    /// <summary>
    /// Same flow as SkipTraining without an affordability check or remaining time. On failure the
    /// evolve button is redrawn before the error popup. Both paths end with RefreshDetails, so a
    /// success refreshes once after the popup and again here.
    /// </summary>
    public IEnumerator FinishTraining()
    {
        ButtonType oldState = EvolveButton.ButtonState;
        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = ButtonType.Loading;
        
        m_evolveButtonText.SetText("EVOLVE_LOADING");
        SceneSingleton<RequestBlockerScreen>.Instance.Show();

        m_skipAutoRefreshDetails = true;

        MonsterEvolutionContext evoContext = new MonsterEvolutionContext(m_definition, true);
        
        FinishTrainingMonster request = Training.FinishTrainingMonster(m_definition);
        yield return request;

        m_skipAutoRefreshDetails = false;
        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
        
        if (request != null && request.IsSuccessful)
        {
            Tracking.Evo(request.TrainedMonster, false);
            m_definition = request.TrainedMonster;
            m_data.Monster = request.TrainedMonster;

            State state = WindowFlow.Instance.Trigger<MonsterEvolutionContext>("MonsterEvolutionPopup", evoContext);
            
            yield return new WaitUntil(() => WindowFlow.Instance.ActiveState == state);
            yield return new WaitUntil(() => state.StateHasExited);

            RefreshDetails(m_data);
        }
        else
        {
            SetupEvolutionButton();
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(request);
        }


        m_evolvePricing.PricingButtonType = EvolveButton.ButtonState = oldState;
        RefreshDetails(m_data);
    }

    /// <summary>
    /// Redraws the whole card once the evolution popup reports it has closed.
    /// </summary>
    public void EvolutionPopupClosed()
    {
        RefreshDetails(m_data);
    }
    
    /// <summary>
    /// Raised by TrainingTimer when it runs out; redraws the evolve button for the finished state.
    /// </summary>
    public void MonsterTrainingFinished()
    {
        SetupEvolutionButton();
    }

    /// <summary>
    /// Opens the spotlight window for the monster currently shown.
    /// </summary>
    public void SpotlightClicked()
    {
        WindowFlow.Instance.Trigger<Definitions.MonsterDefinition>("MonsterSpotlight", m_definition);
    }
}
