/*
 * Shows a time-limited event offer and handles buying it, either with real money through a store
 * product or with in-game currency through an online event request. Show must run first: it stores
 * the context every other method reads, fills art and texts, sorts the rewards so the first
 * becomes the featured item, and starts the expiry watch. Purchase raises a flag the expiry watch
 * waits on. A successful purchase marks the context as purchased and returns to the Map window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MM;
using MM.Online;
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A non-null OfferProduct selects the real-money path; otherwise RewardID and PricingID drive the
/// in-game path. A successful purchase writes OfferPurchased back here.
/// </summary>
public class EventOfferContext
{
    public EventOfferGraphics Graphics;
    public MMStoreProduct OfferProduct;
    public DateTime ExpireTime;
    public int EventID;
    public string PricingID;
    public string RewardID;
    public AssetBundle AssetBundle;
    public bool OfferPurchased;
    public int OfferShownCount;
}

public class EventOfferPopup : Window, IShowable<EventOfferContext>
{
    [SerializeField]
    private Text m_title;
    [SerializeField]
    private Text m_characterName;
    [SerializeField]
    private SmartText m_text;
    [SerializeField]
    private GameObjectResourceLoader m_backgroundLocator;
    [SerializeField]
    private GameObjectResourceLoader m_characterLocator;
    [SerializeField]
    private TextTimer m_timer;

    [Header( "Monster Shard" )]
    [SerializeField]
    private ElementalColouring m_elementalColouring;
    [SerializeField]
    private GameObject m_monsterShardSlot;
    [SerializeField]
    private SpriteResourceLoader m_monsterShardIcon;
    [SerializeField]
    private Text m_monsterShardText;
    [SerializeField]
    private GameObjectResourceLoader m_monsterLogo;

    [Header( "Primary Item" )]
    [SerializeField]
    private GameObject m_primaryItemSlot;
    [SerializeField]
    private SpriteResourceLoader m_primaryItemIcon;
    [SerializeField]
    private Text m_primaryItemText;

    [Header( "Extra Rewards" )]
    [SerializeField]
    private Transform m_extraRewardContainer;
    [SerializeField]
    private EventOfferItem m_extraRewardPrefab;

    [Header( "Buttons" )]
    [SerializeField]
    private GameObject m_realCurrencyPurchaseButton;
    [SerializeField]
    private Text m_actualPriceText;
    [SerializeField]
    private UberButton m_gameCurrencyPurchaseButton;
    [SerializeField]
    private ButtonPricingPopulator m_gameCurrencyPricing;

    private EventOfferContext m_context;
    /// <summary>
    /// Set by Purchase; the expiry coroutine holds while it is true. Only the failed in-game
    /// purchase path clears it.
    /// </summary>
    private bool m_purchasingOffer;

    /// <summary>
    /// Sort key per reward currency, indexed by the enum's integer value, lower first; with 20
    /// entries every currency must cast to 0..19. Example: a currency casting to 19 maps to 1 and
    /// one casting to 0 maps to 2, so the first sorts ahead, and entries mapping to 0 sort ahead of
    /// both.
    /// </summary>
    private static readonly int[] CURRENCY_IMPORTANCE_MAP = new int[]
    {
        2,
        7,
        8,
        4,
        5,
        6,
        6,
        6,
        6,
        6,
        9,
        10,
        11,
        0,
        0,
        0,
        0,
        0,
        3,
        1
    };

    /// <summary>
    /// Returns null for a null or empty name; otherwise prefers the offer's own asset bundle when
    /// it contains the name and falls back to the given main-manifest getter. Reads m_context, so
    /// it works only after Show has stored it.
    /// </summary>
    public GameObjectResource GetResource(string name, Func<string, GameObjectResource> mainResourceGetter )
    {
        GameObjectResource result = null;

        if( string.IsNullOrEmpty( name ) == false )
        {
            if( m_context.AssetBundle != null && m_context.AssetBundle.Contains( name ) )
            {
                result = new ExternalGameObjectResource(name, m_context.AssetBundle);
            }
            else
            {
                // load from main asset bundle
                result = mainResourceGetter(name);
            }
        }

        return result;
    }

    public void Show(EventOfferContext context)
    {
        // Stored first because GetResource and the coroutines started below read it.
        m_context = context;
        
        m_title.text = Singleton<Localization>.Instance.Translate(context.Graphics.Title);
        m_characterName.text = Singleton<Localization>.Instance.Translate(context.Graphics.CharacterID);
        m_text.text = Singleton<Localization>.Instance.Translate(context.Graphics.Text);
        m_timer.Expires = context.ExpireTime;

        // The character id is used both as the speaker name key above and as the speaker art name
        // here.
        m_backgroundLocator.Resource = GetResource(context.Graphics.BackgroundID, GameManifest.Instance.Story.GetBackground);
        m_characterLocator.Resource = GetResource(context.Graphics.CharacterID, GameManifest.Instance.Story.GetSpeaker);


        Definitions.RewardDefinition rewardDefinition = null;
        // A store product means a real-money offer: the reward comes from the product, the sale
        // price is shown when available, and only the real-money button is visible.
        if( context.OfferProduct != null )
        {
            MMStoreProduct product = context.OfferProduct;
            rewardDefinition = product.Reward;
            m_actualPriceText.text = product.SalePriceInfoAvailable ? product.SalePrice : product.NormalPrice;
            m_realCurrencyPurchaseButton.SetActive(true);
            m_gameCurrencyPurchaseButton.gameObject.SetActive(false);

            Tracking.OfferViewed( product.ProductName, context.OfferShownCount );
        }
        else
        {
            // No product: the reward is looked up by RewardID and the in-game button prices itself
            // from PricingID.
            rewardDefinition = Definitions.MonstersDatabase.Instance.GetReward( context.RewardID );
            m_gameCurrencyPricing.PriceType = context.PricingID;
            m_realCurrencyPurchaseButton.SetActive(false);
            m_gameCurrencyPurchaseButton.gameObject.SetActive(true);
        }


        // extra reward
        List<RewardsManifest.Reward> rewardList = new List<RewardsManifest.Reward>();
        GameManifest.Instance.Rewards.GetRewardSprites( rewardDefinition, ref rewardList, true );

        // Orders entries by ascending CURRENCY_IMPORTANCE_MAP value; List.Sort is not stable, so
        // entries with equal keys may come out in any order.
        rewardList.Sort(new Comparison<RewardsManifest.Reward>((x, y) => CURRENCY_IMPORTANCE_MAP[(int) x.Currency] - CURRENCY_IMPORTANCE_MAP[(int) y.Currency] ));

        // The lowest-keyed entry becomes the featured reward, so rewardList must hold at least one
        // entry.
        RewardsManifest.Reward primaryReward = rewardList[0];


        // A monster reward shows the shard slot instead of the primary item slot, with count and
        // name on one line, the logo from the monster's first graphics and its element colouring.
        if( string.IsNullOrEmpty( rewardDefinition.MonsterIdentifier ) == false )
        {
            m_monsterShardSlot.SetActive( true );
            m_primaryItemSlot.SetActive( false );

            string strCount = primaryReward.Value.ToString();
            string strItemName = Singleton<Localization>.Instance.Translate(primaryReward.Name);
            m_monsterShardText.text = LocalizationUtils.SharedStringBuilder.AppendFormat( "{0} {1}", strCount, strItemName).ToString();
            m_monsterShardIcon.Resource = primaryReward.SpriteResource;

            var monster = GameManifest.Instance.Monsters.GetMonster(rewardDefinition.MonsterIdentifier);

            m_monsterLogo.Resource = monster.GetGraphics(0).MonsterLogo;

            Definitions.MonsterDescription monsterDefinition;
            Definitions.MonstersDatabase.Instance.GetMonster(rewardDefinition.MonsterIdentifier, out monsterDefinition);
            m_elementalColouring.CurrentElement = monsterDefinition.Element.Identifier;
        }
        else
        {
            m_monsterShardSlot.SetActive( false );
            m_primaryItemSlot.SetActive( true );

            // Artefacts show only their translated name and the artefact manifest icon; other
            // currencies show a thousands-separated amount above the name.
            if( primaryReward.Currency == RewardsManifest.CurrencyType.Artefact )
            {
                SpriteResource artefactSprite = GameManifest.Instance.Artefacts.GetSpriteResourceByIdentifier( primaryReward.Name );
                m_primaryItemIcon.Resource = artefactSprite;
                m_primaryItemText.text = Singleton<Localization>.Instance.Translate(primaryReward.Name);
            }
            else
            {
                m_primaryItemIcon.Resource = primaryReward.SpriteResource;

                string strCount = LocalizationUtils.FormatThousandSeperator(primaryReward.Value);
                string strItemName = Singleton<Localization>.Instance.Translate(primaryReward.Name);
                m_primaryItemText.text = LocalizationUtils.SharedStringBuilder.AppendFormat( "{0}\n{1}", strCount, strItemName).ToString();
            }
        }

        // extra rewards, skip the first, since is the hero item
        for( int i = 1; i < rewardList.Count; i++ )
        {
            // create an extra reward prefab
            EventOfferItem item = Instantiate(m_extraRewardPrefab);
            // worldPositionStays false lets the row take the container's layout instead of keeping
            // its own world position.
            item.transform.SetParent(m_extraRewardContainer, false);
            item.Populate(rewardList[i]);
        }

        // Hides the hamburger menu while the popup is shown; Hide turns it back on.
        SceneSingleton<FramePlayerState>.Instance.EnableHamburger(false);

        StartCoroutine(OfferExpiredHandler());
    }

    /// <summary>
    /// Waits in real time, unaffected by Time.timeScale, until ExpireTime by server clock; a past
    /// ExpireTime gives a negative wait that ends at its first check. It then holds while a
    /// purchase is in flight, shows the OFFER_ENDED notice and goes to the Map once that is
    /// dismissed.
    /// </summary>
    private IEnumerator OfferExpiredHandler()
    {
        TimeSpan timeSpan = m_context.ExpireTime - Services.TimeService.ComputedCurrentServerTime;
        yield return new WaitForSecondsRealtime((float)timeSpan.TotalSeconds);

        yield return new WaitWhile( () => m_purchasingOffer);

        string timeOutDescription = Singleton<Localization>.Instance.Translate("OFFER_ENDED");
        ErrorContext context = new ErrorContext(
            overrideString: timeOutDescription,
            yes: "OK",
            no: null,
            yesType: ButtonType.CTP,
            noType: ButtonType.Normal,
            titleKey: "SORRY");


        yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
        WindowFlow.Trigger("Map");
    }

    public override void Hide()
    {
        base.Hide();

        SceneSingleton<FramePlayerState>.Instance.EnableHamburger(true);
    }

    public void CancelOffer()
    {
        WindowFlow.Trigger("Map");
    }

    /// <summary>
    /// Marks a purchase in flight before branching so the expiry watch holds off. In-game offers
    /// buy only when the pricing says the player can afford it; otherwise the Store opens with an
    /// out-of-resource context.
    /// </summary>
    public void Purchase()
    {
        m_purchasingOffer = true;
        if( m_context.OfferProduct != null )
        {
            StartCoroutine(PurchaseCoroutine());
        }
        else
        {
            if( m_gameCurrencyPricing.CanAfford )
            {
                StartCoroutine(PurchaseInGameCurrencyCoroutine());
            }
            else
            {
                // show store
                var storeContext = new StoreScreenContext(TrackingPreviousScreen.PreviousActionEnum.OutOfResource);
                WindowFlow.Trigger("Store", storeContext);
            }
        }
    }

    /// <summary>
    /// On success tracks acceptance, flags the context as purchased and returns to the Map; on
    /// failure the coroutine just ends.
    /// </summary>
    private IEnumerator PurchaseCoroutine()
    {
        AsyncStoreOperation response = m_context.OfferProduct.Purchase(false);
        yield return response;

        if( response.IsSuccessful )
        {
            Tracking.OfferAccepted(m_context.OfferProduct.ProductName);
            m_context.OfferPurchased = true;
            WindowFlow.Trigger("Map");
        }
    }

    /// <summary>
    /// The button spinner covers only the server request. On success any granted monster, then any
    /// granted artefact, is shown in its own window before the context is marked purchased and the
    /// Map opens.
    /// </summary>
    private IEnumerator PurchaseInGameCurrencyCoroutine()
    {
        m_gameCurrencyPurchaseButton.ShowLoading();
        MapEventPurchaseOffer request = MM.Online.Events.PurchaseOffer(m_context.EventID);
        yield return request;
        m_gameCurrencyPurchaseButton.HideLoading();

        if( request.IsSuccessful )
        {
            if( request.Monster != null )
            {
                Definitions.MonsterDefinition monster = Singleton<PlayerState>.Instance.Monsters.Find((m) => m.MonsterIdentifier == request.Monster.Type);
                if( monster != null )
                {
                    var reward = Definitions.MonstersDatabase.Instance.GetReward(m_context.RewardID);
                    // A reward with no fixed monster grants random shards, otherwise its fixed
                    // shards; that amount goes to the evolution popup.
                    var shards = string.IsNullOrEmpty( reward.MonsterIdentifier ) ? reward.MonsterRandomShards : reward.MonsterShards;

                    var evoContext = new MonsterEvolutionContext(monster, shards);
                    State childState = WindowFlow.Trigger("MonsterEvolutionPopup", evoContext);
                    // Waits first until the child window is the active state, then until it has
                    // exited, so the next popup or the Map follows only after it closes.
                    yield return new WaitUntil(() => WindowFlow.ActiveState == childState);
                    yield return new WaitUntil(() => childState.StateHasExited);
                }
                else
                {
                    Log.DebugRed(string.Format("Failed to find monster in player collection identifier={0}.", request.Monster.Type));
                }
            }

            if( request.Artefact != null )
            {
                Artefact artefact = Singleton<PlayerState>.Instance.Artefacts.Find((a) => a.Definition.Identifier == request.Artefact.ArtefactIdentifier);
                if( artefact != null )
                {
                    State childState = WindowFlow.Trigger("CapturedArtefact", artefact);
                    yield return new WaitUntil(() => WindowFlow.ActiveState == childState);
                    yield return new WaitUntil(() => childState.StateHasExited);
                }
                else
                {
                    Log.DebugRed(string.Format("Failed to find artefact identifier={0}.", request.Artefact.ArtefactIdentifier));
                }
            }


            m_context.OfferPurchased = true;
            WindowFlow.Trigger("Map");
        }
        else 
        {
            ErrorContext context = new ErrorContext(request.Status, "OK", null, ButtonType.CTP, ButtonType.Normal, "ERROR");
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);
            // Cleared only after the error popup closes, so a pending expiry notice can follow it.
            m_purchasingOffer = false;
        }
    }

}
