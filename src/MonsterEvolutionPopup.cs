/*
 * Runs the popup shown after a monster is summoned, evolved or given shards. Show reads a
 * MonsterEvolutionContext and chooses the evolve panel when Evolved is set, or the shard panel
 * when it is not. After that, the Animator drives everything. Animation events call the On...
 * methods, and those set the bools EvoReady, GachaReady, ExtraShards, Stats and Next to move the
 * state machine forward. Star widgets report back through StarFillFinished and StarComplete. The
 * context object is shared state: InitialiseForExtraShards rewrites it in place so that the shard
 * panel can replay after an evolution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterEvolutionPopup : Window, IShowable<MonsterEvolutionContext>
{
    [SerializeField]
    private GameObject m_evoParent;

    [SerializeField]
    private GameObject m_shardParent;

    [SerializeField]
    private ElementalColouring m_colouring;

    [Header("Evo Info")]
    [SerializeField]
    private GameObjectResourceLoader m_monsterImage;

    [SerializeField]
    private GameObjectResourceLoader m_evoMonsterLogo;

    [SerializeField]
    private List<MonsterEvoStar> m_evoStars;

    [SerializeField]
    private MonsterEvoUnlockable m_unlockable;

    [SerializeField]
    private Text m_title;

    [Header("Shard Info")]
    [SerializeField]
    private GameObjectResourceLoader m_shardMonsterLogo;

    [SerializeField]
    private List<MonsterEvoStar> m_shardStars;

    [SerializeField]
    private LocalizeText m_nextTierLabel;

    [SerializeField]
    private SpriteResourceLoader m_nextTierCurrency;

    [SerializeField]
    private Text m_nextTierCost;

    [SerializeField]
    private SpriteResourceLoader m_shardImage;

    [SerializeField]
    private MonsterEvoStats m_stats;

    [SerializeField]
    private Text m_gachaReadyText;

    [SerializeField]
    private MonsterEvoPrompt m_evoStatePrompt;

    [SerializeField]
    private GameObject m_overChargeGlow;

    /// <summary>
    /// Holds the evolved portrait only when it differs from the old one. It is retained while the
    /// popup is open and released in OnDisable, and its presence decides whether the EvoMonster
    /// trigger fires.
    /// </summary>
    private GameObjectResource m_newMonsterPortrait;
    private MonsterEvolutionContext m_context;
    /// <summary>
    /// True when the stats step should play after the shard animation. Set in
    /// InitialiseShardInformation and read by OnShardAnimationComplete and OnStarFillFinished.
    /// </summary>
    private bool m_statsChanged;

    private Animator m_evoAnimator;
    /// <summary>
    /// Fetches the Animator lazily, so the handlers can use it before Show has run.
    /// </summary>
    public Animator EvoAnimator
    {
        get
        {
            if (m_evoAnimator == null)
            {
                m_evoAnimator = GetComponent<Animator>();
            }

            return m_evoAnimator;
        }
    }

    public void OnEnable()
    {
        // Stars from both lists report fill completion to the same handler. Unsubscribing in
        // OnDisable keeps a disabled popup from reacting.
        foreach (var star in m_evoStars)
        {
            star.StarFillFinished += OnStarFillFinished;
        }

        foreach (var star in m_shardStars)
        {
            star.StarFillFinished += OnStarFillFinished;
        }
    }

    public void OnDisable()
    {
        foreach (var star in m_evoStars)
        {
            star.StarFillFinished -= OnStarFillFinished;
        }

        foreach (var star in m_shardStars)
        {
            star.StarFillFinished -= OnStarFillFinished;
        }

        // Drops the retained evolved portrait so the next Show starts with none.
        if (m_newMonsterPortrait != null)
        {
            m_newMonsterPortrait.Release();
            m_newMonsterPortrait = null;
        }
    }

    public void Show(MonsterEvolutionContext context)
    {
        m_context = context;
        m_evoAnimator = GetComponent<Animator>();

        // Only one of the two panels is visible at a time, chosen by Evolved.
        m_evoParent.SetActive(context.Evolved);
        m_shardParent.SetActive(!context.Evolved);

        if (context.Evolved)
        {
            InitialiseEvoInformation();
        }
        else
        {
            InitialiseShardInformation();
        }

        m_colouring.CurrentElement = context.Monster.Element.Identifier;

        // Clears the flags a previous showing may have left set before firing the opening trigger.
        EvoAnimator.SetBool("EvoReady", false);
        EvoAnimator.SetBool("GachaReady", false);
        EvoAnimator.SetBool("ExtraShards", false);
        EvoAnimator.SetBool("Evolved", m_context.Evolved);
        EvoAnimator.SetTrigger("EvoAppear");


    }

    private void InitialiseEvoInformation()
    {
        var currentMonsterActual = m_context.Monster.Payload.GetGraphics(m_context.Monster);
        // Graphics for the previous tier give the before-image. For example, a monster that has
        // just reached tier 3 first shows its tier-2 portrait.
        var oldTypeInfo = m_context.Monster.Payload.GetGraphics(m_context.Monster.Type.Tier - 1);

        var newTierSprite = currentMonsterActual.DropPortrait;
        var oldTierSprite = oldTypeInfo.DropPortrait;
        if (oldTierSprite != newTierSprite)
        {
            // The new portrait is kept only when the artwork actually changes. If it does not, no
            // swap or EvoMonster trigger happens later.
            m_newMonsterPortrait = newTierSprite;

            // Retain the evolved portrait decoding the jpg
            StartCoroutine(m_newMonsterPortrait.Retain());
        }


        // The old portrait is shown first. OnEvoMonsterFinished replaces it with the new one.
        m_monsterImage.Resource = oldTierSprite;
        m_evoMonsterLogo.Resource = currentMonsterActual.MonsterLogo;

        // Tier 1 means the monster was just obtained, so the title reads as a summon success
        // rather than a completed evolution.
        if (m_context.Monster.Type.Tier > 1)
        {
            m_title.text = Localization.Instance.Translate("EVO_COMPLETE");
        }
        else
        {
            m_title.text = Localization.Instance.Translate("GACHA_SUCCESS_TITLE");
        }

        foreach(var star in m_evoStars)
        {
            // Stars up to the current tier are filled. At tier 3, stars 1 to 3 are filled and the
            // rest are empty.
            var filled = star.TierNumber <= m_context.Monster.Type.Tier;
            star.Init(filled);
        }

        m_unlockable.SetMonster(m_context.Monster);
    }

    private void InitialiseShardInformation()
    {
        m_shardMonsterLogo.Resource = m_context.Monster.Payload.GetGraphics(m_context.Monster).MonsterLogo;

		var monster = m_context.Monster;
		
		// Show stars for current NEXT evo
        int nextTier = monster.Type.Tier + 1;

		foreach (var star in m_shardStars)
        {
            // Stars below the next tier are fully filled. The next-tier star gets a partial fill,
            // and higher stars are left empty.
            var filled = star.TierNumber <= nextTier;
            float starFill = 1;


            // Get shard percentage for NEXT TIER
            if (star.TierNumber == nextTier)
            {
                float shardsForNextTier = monster.Evo.ShardCount;

                // The fill starts from the count before this gain, so the star animation can grow
                // it afterwards. For example, 30 shards with 10 gained and 40 needed gives 20 / 40
                // = 0.5. The result is clamped to 0 to 1.
                float shardValue = Mathf.Clamp((monster.Shards - m_context.ShardsGained) / shardsForNextTier, 0, 1);

                starFill = shardValue;
            }
			

			star.Init(filled, starFill);
		}

        var shardIcon = monster.Payload.ShardIcon;

        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - Open() prevShard:{0}, currentShards:{1}", m_context.OldShards, monster.Shards);

        m_nextTierCurrency.Resource = shardIcon;
        m_shardImage.Resource = shardIcon;

        var existingSummoned = monster.Type.Tier;
        // At the maximum tier there is no next tier to save for, so the cost shows a bare shard
        // count with no denominator.
        bool overCharged = existingSummoned == Definitions.MonstersDatabase.Instance.GetMaxTierAllowed();
        m_overChargeGlow.SetActive(overCharged);

        if (overCharged)
        {
            m_nextTierCost.text = m_context.OldShards.ToString();
            m_nextTierLabel.SetKey("EVOLVE_OVERCHARGE");

            m_stats.gameObject.SetActive(true);
            m_stats.SetMonster(m_context);
        }
        else
        {
            m_nextTierCost.text = string.Format("{0} / {1}", m_context.OldShards, monster.Evo.ShardCount);
            // Tier 0 means the monster has not been summoned yet, so the label offers a summon and
            // the stats block stays hidden.
            if (existingSummoned >= 1)
            {
                m_nextTierLabel.SetKey("EVOLVE_NEXT_TIER");

                m_stats.gameObject.SetActive(true);
                m_stats.SetMonster(m_context);
            }
            else
            {
                m_nextTierLabel.SetKey("SUMMON_NEXT_TIER");

                m_stats.gameObject.SetActive(false);
            }
        }

        // The stats step plays only if the monster was below the evolve threshold before this
        // gain.
        m_statsChanged = m_context.OldShards < monster.Evo.ShardCount;


        m_gachaReadyText.text = Localization.Instance.TranslateWithParameter("SHARDS_AVAILABLE_GACHA", monster.LocalizedNameWithColour);

        var evoState = MonsterEvolution.GetEvolutionState(m_context.Monster);
        if (evoState != MonsterEvolution.State.None)
        {
            // A monster whose evolution is already under way skips the stats step and shows the
            // in-progress prompt.
            m_statsChanged = false;

            m_evoStatePrompt.SetCurrentlyEvoing();
        }
        else if (existingSummoned >= 1)
        {
            m_evoStatePrompt.SetReadyToEvolve(m_context.ExtraShards);
        }
        else
        {
            m_evoStatePrompt.SetReadyToSummon();
        }
    }

    /// <summary>
    /// Monster already unlocked, so reset the popup for the extra shards
    /// </summary>
    private void InitialiseForExtraShards()
    {
        m_evoParent.SetActive(false);
        m_shardParent.SetActive(true);

        // Treats every current shard as newly gained from zero, so the shard star refills from
        // empty. This must happen before InitialiseShardInformation, which reads these context
        // values.
        m_context.SetOldState(m_context.Monster);
        m_context.OldShards = 0;
        m_context.ShardsGained = m_context.Monster.Shards;
        m_context.ExtraShards = m_context.Monster.Shards > m_context.Monster.Evo.ShardCount;
        m_context.Evolved = false;

        InitialiseShardInformation();

        EvoAnimator.SetBool("EvoReady", false);
        EvoAnimator.SetBool("GachaReady", false);
    }

    public void UIOnClose()
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - UIOnClose()");

        EvoAnimator.SetBool("EvoReady", false);
        EvoAnimator.SetBool("GachaReady", false);
        EvoAnimator.SetBool("ExtraShards", false);
        EvoAnimator.SetTrigger("EvoClose");
    }

    public void OnNextClicked()
    {
        // Extra shards get their own shard screen only after an evolution and below tier 7. Any
        // other case closes the popup.
        if (m_context.Evolved && m_context.ExtraShards && m_context.Monster.Type.Tier < 7)
        {
            InitialiseForExtraShards();
            // Clears Next before raising ExtraShards, so the state machine runs the shard sequence
            // instead of moving on.
            EvoAnimator.SetBool("Next", false);
            EvoAnimator.SetBool("ExtraShards", true);
        }
        else
        {
            UIOnClose();
        }
    }


    public void OnShardAnimationComplete()
    {
        // The same max-tier test as in InitialiseShardInformation, now showing the current shard
        // total after the gain.
        bool overCharged = m_context.Monster.Type.Tier == Definitions.MonstersDatabase.Instance.GetMaxTierAllowed();

        if (overCharged)
        {
            m_nextTierCost.text = m_context.Monster.Shards.ToString();
        }
        else
        {
            m_nextTierCost.text = string.Format("{0} / {1}", m_context.Monster.Shards, m_context.Monster.Evo.ShardCount);
        }

        int nextTier = m_context.Monster.Type.Tier + 1;
        // May find no star, for example when the next tier has no star in the list.
        var star = m_shardStars.Find(x => x.TierNumber == nextTier);

        if (m_statsChanged)
        {
            MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnShardAnimationComplete() m_statsChanged TRUE");

            // With a next-tier star, the star plays the shard gain and its StarFillFinished later
            // sets Stats. Without one, Stats is set by a timer instead.
            if (star != null)
            {
                star.PlayShardsAnim(m_context.Monster, m_context.ShardsGained);
            }
            else
            {
                StartCoroutine(ShowStatsAfterDelay());
            }
        }
        else
        {
            MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnShardAnimationComplete() m_statsChanged FALSE");

            var evoState = MonsterEvolution.GetEvolutionState(m_context.Monster);

            // Evolution is offered only when enough shards are held and the monster is not at its
            // maximum tier.
            bool evoAvaialble = m_context.Monster.Shards >= m_context.Monster.Evo.ShardCount && evoState != MonsterEvolution.State.MaxTier;

            EvoAnimator.SetBool("EvoReady", evoAvaialble);

            if (star != null && evoAvaialble)
            {
                star.Pulse();
            }

            CheckMonsterAvailableInGacha();

            MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - Next on21");
            // Next is raised here only when no stats step will follow. Otherwise OnStatsFinished
            // raises it.
            EvoAnimator.SetBool("Next", true);
        }
    }

    IEnumerator ShowStatsAfterDelay()
    {
        yield return new WaitForSeconds(1);

        EvoAnimator.SetBool("Stats", true);
    }

    public void OnShardsUpdated(AnimatorWaitContext context)
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnShardsUpdated()");
    }

    public void OnMonsterEvolve(AnimatorWaitContext context)
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnMonsterEvolve()");
        // Animates the star for the tier just reached.
        var star = m_evoStars.Find(x => x.TierNumber == m_context.Monster.Type.Tier);

        if (star != null)
        {
            star.PlayNewTierAnim();

            if(m_newMonsterPortrait != null)
            {
                // The EvoMonster trigger is tied to this star's completion only when a new
                // portrait exists.
                star.StarComplete += OnStarFillCompleted;
            }
        }
    }

    public void OnStarFillCompleted(MonsterEvoStar star)
    {
        EvoAnimator.SetTrigger("EvoMonster");
        // Unsubscribes at once so the trigger fires once for each evolution.
        star.StarComplete -= OnStarFillCompleted;
    }

    public void OnStarFillFinished()
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnStarFillFinished()");

        CheckMonsterCanNowEvo();

        // Shows stats only if InitialiseShardInformation left m_statsChanged true.
        EvoAnimator.SetBool("Stats", m_statsChanged);
    }

    public void OnEvoMonsterFinished()
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - OnEvoMonsterFinished()");
        // Swaps in the portrait retained in InitialiseEvoInformation.
        m_monsterImage.Resource = m_newMonsterPortrait;
    }

    public void OnUnlockedSkillAppeared(AnimatorWaitContext context)
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - Next on44");
        EvoAnimator.SetBool("Next", true);
    }

    public void OnCloseFinished()
    {
        WindowFlow.Trigger("Back");
    }

    private void CheckMonsterCanNowEvo()
    {
        // Unlike OnShardAnimationComplete, this test ignores the maximum-tier state.
        bool evoAvaialble = m_context.Monster.Shards >= m_context.Monster.Evo.ShardCount;
        EvoAnimator.SetBool("EvoReady", evoAvaialble);
    }

    private void CheckMonsterAvailableInGacha()
    {
        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - CheckMonsterCanNowEvo()");
        EvoAnimator.SetBool("GachaReady", m_context.AvailableInPortal);
    }

    public void OnStatsFinished()
    {
        CheckMonsterAvailableInGacha();

        MelriLor.Core.Log.Debug("DEV | MonsterEvoPopup - Next on78");
        EvoAnimator.SetBool("Next", true);
    }

}
