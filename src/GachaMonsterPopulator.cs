/*
 * Drives the monster summon panel: it shows the empty or non-empty pool view, the free-summon
 * timer and the price, and cycles through the gacha pool's monsters in shuffled order. Two loader
 * slots alternate: the next monster's portrait and logo load into the hidden slot, and the view
 * swaps only once they are loaded. OnEnable populates the panel and may start a tutorial step, and
 * OnDisable stops the cycle. A summon sends an online request; on success it fills the
 * GachaContext singleton and moves the window flow to GachaPortal.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;

public class GachaMonsterPopulator : MonoBehaviour
{
    [SerializeField] private GameObjectResourceLoader[] m_monsterPortraitLoaders;
    [SerializeField] private GameObjectResourceLoader[] m_monsterLogoLoaders;
    /// <summary>
    /// Slot (0 or 1) that the next monster loads into; the other slot holds the monster on screen.
    /// </summary>
    private int m_loaderIndex = 0;
    [SerializeField] private GameObject m_gachaPoolNotEmpty;
    [SerializeField] private GameObject m_gachaPoolEmpty;
    [SerializeField] private GameObjectResourceLoader m_monsterLogo;
    [SerializeField] private Text m_monsterPoolCount;
    [SerializeField] private TextTimer m_nextFreeTimer;
    [SerializeField] private float m_gachaMonsterCycleDelay;
    [SerializeField] private UberButton m_gachaButton;
    [SerializeField] private ButtonPricingPopulator m_gachaPricing;
    [SerializeField] private GameObject m_timeLocator;
    [SerializeField] private ElementalColouring m_colouring;
    private Coroutine m_cycleMonstersRoutine;
    private int m_nextMonsterShuffleIndex = 0;
    /// <summary>
    /// Shuffled indices into the pool, kept between runs and rebuilt only when the pool size
    /// changes.
    /// </summary>
    private List<int> m_monsterPoolRandomisedOrdering = new List<int>();

    [Header("NUF")]
    public TutorialStep m_step1;
    public TutorialStep m_step2;
    public TutorialObject m_summonButton;

    private void OnEnable()
    {
        Populate();

        if(NUF.ShowFreeGatcha())
        {
            StartCoroutine(DelayedNUF());
        }
    }

    private void OnDisable()
    {
        if (m_cycleMonstersRoutine != null)
        {
            StopCoroutine(m_cycleMonstersRoutine);
            m_cycleMonstersRoutine = null;
        }
    }

    private IEnumerator DelayedNUF()
    {
        yield return null;
        TutorialManager.ExecuteStep(m_step1);
        // This subscription is removed in OnTutorialFinished, when the second step runs.
        SceneSingleton<TutorialView>.Instance.Finished += OnTutorialFinished;
    }

    private void EnableLoaders(int index, bool enable)
    {
        // A loader may not have instantiated its resource yet, so a missing instance is skipped.
        if (m_monsterLogoLoaders[index].ResourceInstance)
        {
            m_monsterLogoLoaders[index].ResourceInstance.SetActive(enable);
        }

        if (m_monsterPortraitLoaders[index].ResourceInstance)
        {
            m_monsterPortraitLoaders[index].ResourceInstance.SetActive(enable);
        }
    }

    private IEnumerator CycleMonstersRandomly()
    {
        int index = 0;
        m_loaderIndex = 0;
        // Slot 1 is shown and slot 0 hidden at start, because the first monster loads into slot 0.
        EnableLoaders(0, false);
        EnableLoaders(1, true);

        List<GachaMonster> monsterPool = Singleton<PlayerState>.Instance.Gacha.Monsters;
        // On a size change, rebuilds the identity list 0..n-1 and then shuffles it; otherwise it
        // only reshuffles. Example: a pool of 4 gives [0,1,2,3], which might become [2,0,3,1].
        if (m_monsterPoolRandomisedOrdering.Count != monsterPool.Count)
        {
            m_monsterPoolRandomisedOrdering.Clear();
            for (int i = 0; i < monsterPool.Count; ++i)
            {
                m_monsterPoolRandomisedOrdering.Add(i);
            }

            m_monsterPoolRandomisedOrdering.Shuffle();

        }
        else
        {
            m_monsterPoolRandomisedOrdering.Shuffle();
        }

        while (true)
        {
            GachaMonster mon = monsterPool[m_monsterPoolRandomisedOrdering[index]];
            // Tier 0 graphics are used for every pool entry.
            MonsterManifest.MonsterGraphics graphics = MonsterFactory.GetMonsterPayload(mon.Monster.Identifier).TierGraphics[0];

            int otherLoaderIndex = m_loaderIndex == 0 ? 1 : 0;

            // Flagged as not initially enabled, so the new instances stay hidden until the swap
            // below.
            m_monsterPortraitLoaders[m_loaderIndex].InitiallyEnabled = false;
            m_monsterLogoLoaders[m_loaderIndex].InitiallyEnabled = false;
            m_monsterPortraitLoaders[m_loaderIndex].Resource = graphics.SummonPortrait;
            m_monsterLogoLoaders[m_loaderIndex].Resource = graphics.MonsterLogo;

            // The label shows one less than the pool size and is hidden when the pool has one
            // monster. A pool of 5 shows 4, and a pool of 1 hides the label.
            m_monsterPoolCount.SetText("GACHA_POOL_COUNT", monsterPool.Count - 1);
            m_monsterPoolCount.enabled = monsterPool.Count > 1;

            if (graphics.MonsterLogo != null)
            {
                // Each wait needs both the resource loaded and the loader's instance created; a
                // null graphic skips its wait.
                yield return new WaitUntil(() =>
                {
                    return graphics.MonsterLogo.ResourceLoaded && m_monsterLogoLoaders[m_loaderIndex].ResourceInstance != null;
                });
            }

            if(graphics.SummonPortrait != null)
            {
                yield return new WaitUntil(() =>
                {
                    return graphics.SummonPortrait.ResourceLoaded && m_monsterPortraitLoaders[m_loaderIndex].ResourceInstance != null;
                });
            }

            m_colouring.CurrentElement = mon.Monster.Element.Identifier;

            // The swap hides the old slot, shows the new one, then clears the old slot's resources
            // so it can take the next monster.
            EnableLoaders(otherLoaderIndex, false);
            EnableLoaders(m_loaderIndex, true);

            m_monsterPortraitLoaders[otherLoaderIndex].Resource = null;
            m_monsterLogoLoaders[otherLoaderIndex].Resource = null;

            yield return new WaitForSeconds(m_gachaMonsterCycleDelay);

            index++;
            // Wraps the index: with a pool of 3 it goes 0,1,2,0. The shuffled order stays fixed
            // until the coroutine restarts.
            if (index >= monsterPool.Count)
            {
                index = 0;
            }

            // Flips the slot, so the next monster loads into the slot that was just cleared.
            m_loaderIndex = m_loaderIndex == 0 ? 1 : 0;
        }
    }

    private void Populate()
    {
        // Both views are switched off first, then one is switched back on according to the pool
        // size.
        m_gachaPoolEmpty.SetActive(false);
        m_gachaPoolNotEmpty.SetActive(false);

        List<GachaMonster> monsters = Singleton<PlayerState>.Instance.Gacha.Monsters;
        m_gachaPoolEmpty.SetActive(monsters.Count == 0);
        m_gachaPoolNotEmpty.SetActive(monsters.Count > 0);

        m_nextFreeTimer.Expires = Singleton<PlayerState>.Instance.Gacha.NextMonsterFreePlay;

        m_gachaPricing.PriceType = "gacha_monsters";
        // Quantity is 0 when the timer has finished or MonsterSummons is above 0, otherwise 1.
        // Summon applies the same condition to decide its free flag.
        m_gachaPricing.PriceQuantity = (m_nextFreeTimer.Finished || Singleton<PlayerState>.Instance.Wallet.MonsterSummons > 0) ? 0 : 1;

        m_timeLocator.SetActive(!m_nextFreeTimer.Finished);

        if(monsters.Count > 0)
        {
            // Restarting gives a fresh shuffle and slot state on every populate.
            if (m_cycleMonstersRoutine != null)
                StopCoroutine(m_cycleMonstersRoutine);
            m_cycleMonstersRoutine = StartCoroutine(CycleMonstersRandomly());
        }
    }

    private void OnTutorialFinished()
    {
        // Unsubscribes only when the condition holds; otherwise the handler stays subscribed and
        // runs again on the next Finished.
        if (NUF.ShowFreeGatcha())
        {
            SceneSingleton<TutorialView>.Instance.Finished -= OnTutorialFinished;
            TutorialManager.ExecuteStep(m_step2, m_summonButton);
        }
    }

    public void OnSummonClicked()
    {
        if (NUF.ShowFreeGatcha())
        {
            SceneSingleton<TutorialView>.Instance.Finish();
        }

        // The store opens with an OutOfResource context only when premium currency is required and
        // cannot be afforded; otherwise the summon proceeds.
        if (m_gachaPricing.RequiresPremiumCurrency && m_gachaPricing.CanAfford == false)
        {
            StoreScreenContext context = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
            Singleton<WindowFlow>.Instance.Trigger("Store", context);
        }
        else
        {
            StartCoroutine(Summon());
        }
    }

    private IEnumerator Summon()
    {
        m_gachaButton.ShowLoading();
        // Recomputed at click time with the same rule Populate uses for the price.
        bool free = m_nextFreeTimer.Finished || Singleton<PlayerState>.Instance.Wallet.MonsterSummons > 0;

        var monsterRequest = MM.Online.Requests.Gacha.MonsterGacha(free);
        yield return monsterRequest;

        // A null monster means failure: the error popup is awaited, then loading is hidden so the
        // button works again. On success, loading stays shown while the window changes.
        if (monsterRequest.Monster != null)
        {
            if (free)
            {
                Achievements.MonsterSummonedFree();
            }
            else
            {
                Achievements.MonsterSummonedPaid();
            }

            // GachaPortal reads this to choose its tutorial branch.
            GachaPortal.SummonWasFree = free;

            Tracking.GachaMonster(monsterRequest.Monster, monsterRequest.Shards, !free);

            // The payload is attached before the monster is stored, because GachaPortalLoader
            // reads graphics from it.
            monsterRequest.Monster.Payload = MonsterFactory.GetMonsterPayload(monsterRequest.Monster.MonsterIdentifier);

            Singleton<GachaContext>.Instance.Monster = monsterRequest.Monster;
            Singleton<GachaContext>.Instance.Shards = monsterRequest.Shards;
            SceneSingleton<BootLoader>.Instance.Loading(false);
            Singleton<WindowFlow>.Instance.Trigger("GachaPortal");
        }
        else
        {
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(monsterRequest);
            m_gachaButton.HideLoading();
        }
    }
}
