/*
 * Runs one server-driven event upsell at a time, from taking in the message through download,
 * display and saved progress. SetUpsell checks a message, reads its bundle, product, interval and
 * flag settings, and restores the counter and purchase flag saved under the same GUID.
 * InitialiseUpsell then downloads the bundle, announces the offer and starts the expiry timer.
 * ShowUpsell weighs the counter against the interval and starts a coroutine that shows the intro
 * and offer windows over the Map state, then saves progress. SetupOfferButton relies on a
 * successful InitialiseUpsell, and ResetUpsell empties the manager so it can take a new message.
 */
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.Store;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UpsellManager : SceneSingleton<UpsellManager>
{
    /// <summary>
    /// Raised with true when the bundle has downloaded, and with false when a one-off offer is
    /// bought or the offer expires. The empty default lets Invoke run with no subscribers.
    /// </summary>
    public static Action<bool> OnUpsellOfferChanged = (bool a) => { };


    /// <summary>
    /// User-state key for the saved record: a dictionary holding the message GUID, the show counter
    /// under "t" and the purchase flag under "p".
    /// </summary>
    const string UpsellCounterKey = "evt_upsell_count";


    const string LOC_MANIFEST_NAME = "UpsellLocalizationManifest";
    const string UPSELL_MANIFEST_NAME = "UpsellManifest";


    PrivateUserStateService m_userState;

    private Message m_fenbeLioMessage;
    private MMStoreProduct m_product;

    private bool m_redirectToOffer = false;
    private bool m_oneOffPurchase = false;


    private string m_assetBundleName;
    private MM.Online.PayloadService.PayloadDefinition m_assetBundleDefinition = null;

    private int m_upsellInterval;
    private int m_purchasedUpsellInterval;


    /// <summary>
    /// Counts system-initiated show requests, whether or not they displayed anything. A
    /// user-initiated show sets it to 1, and 0 means the intro has not been shown yet.
    /// </summary>
    private int m_upsellCounter = 0;


    private bool m_bundleDownloaded = false;
    public bool HasUpsellOffer { get { return m_bundleDownloaded && m_product != null; } }

    /// <summary>
    /// True while ShowUpsellCoroutine runs. ShowUpsell returns early on it and SetupOfferButton
    /// waits on it.
    /// </summary>
    private bool m_showingUpsell = false;
    private bool m_purchased = false;

    /// <summary>
    /// Counts offer windows actually opened. Unlike m_upsellCounter, it is not saved to user state.
    /// </summary>
    private int m_upsellShownCounter = 0;


    //-----------------------------------------------------
    private PrivateUserStateService PrivateUserState
    {
        get {
            if (m_userState == null)
            {
                m_userState = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.PrivateUserStateService>();
            }
            return m_userState;
        }
    }


    //-----------------------------------------------------
    public void ResetUpsell()
    {
        // Setting the message back to null is what lets SetUpsell accept a new one. Both intervals
        // fall back to 100.
        m_fenbeLioMessage = null;
        m_product = null;
        m_upsellInterval = 100;
        m_purchasedUpsellInterval = 100;
        m_upsellCounter = 0;
        m_upsellShownCounter = 0;
        this.m_bundleDownloaded = false;
        this.m_purchased = false;
    }


    //-----------------------------------------------------
    public void SetUpsell(Message fenbeLioMessage)
    {
        // Only the first message is taken until ResetUpsell clears it.
        if (m_fenbeLioMessage != null)
            return;

        long masterLevelLock;
        Helpers.TryGetTypedValue<long>(fenbeLioMessage.Data, GameMessageConstants.MasterLevelLock, out masterLevelLock);
        // A message locked above the player's master level is ignored, which leaves no upsell set.
        if (Singleton<PlayerState>.Instance.Levelling.MasterLevel < masterLevelLock)
            return;

        if (!Helpers.TryGetTypedValue<string>(fenbeLioMessage.Data, GameMessageConstants.Bundle, out m_assetBundleName))
            return;

        string productID;
        if (Helpers.TryGetTypedValue<string>(fenbeLioMessage.Data, GameMessageConstants.ProductID, out productID))
        {
            var products = Singleton<StoreManager>.Instance.Catalogue.Products;
            // The product is matched by name in the store catalogue. If none matches, m_product is
            // not assigned, and the upsell can still show its intro.
            StoreProduct mmProduct = products.Find(x =>  x.Name == productID);
            if (mmProduct != null)
                m_product = new MMStoreProduct(mmProduct);
        }

        Helpers.TryGetTypedValue<int>(fenbeLioMessage.Data, GameMessageConstants.UpsellInterval, out m_upsellInterval);

        Helpers.TryGetTypedValue<int>(fenbeLioMessage.Data, GameMessageConstants.PurchasedUpsellInterval, out m_purchasedUpsellInterval);

        int redirectToOffer;
        Helpers.TryGetTypedValue(fenbeLioMessage.Data, GameMessageConstants.RedirectToOffer, out redirectToOffer);
        // Any nonzero value turns redirect on, which makes the offer follow the intro.
        m_redirectToOffer = redirectToOffer != 0;

        int oneOffPurchase = 1;
        Helpers.TryGetTypedValue<int>(fenbeLioMessage.Data, GameMessageConstants.OneOffPurchase, out oneOffPurchase);
        m_oneOffPurchase = oneOffPurchase != 0;

        //Check if user is new or already shown the upsell.
        object userStateObj = PrivateUserState.GetUserStateData(UpsellCounterKey);
        // Saved progress is restored only when the stored GUID equals this message's GUID. A
        // record for another message is left unused.
        if (userStateObj != null)
        {
            var lastUpsellObj = userStateObj as Dictionary<string, object>;
            if (fenbeLioMessage.GUID == (string)lastUpsellObj["GUID"])
            {
                Helpers.TryGetTypedValue<bool>((lastUpsellObj), "p", out m_purchased);

                //don't set this upsell if this is a one time purchase, and the user has already bought the offer.
                if (m_oneOffPurchase && m_purchased)
                {
                    // A one-off offer already bought for this message is not set again, so
                    // ShowUpsell keeps returning false.
                    return;
                }

                Helpers.TryGetTypedValue((lastUpsellObj), "t", out m_upsellCounter);
            }
        }


        //set upsell message
        m_fenbeLioMessage = fenbeLioMessage;
    }


    //-----------------------------------------------------
    public IEnumerator InitialiseUpsell()
    {
        //No message to fetch for this upsell
        if (m_fenbeLioMessage == null)
            yield break;
        
        
        // The payload service maps the bundle name to a download definition. If the lookup fails,
        // the message is cleared and the upsell is dropped.
        var result = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PayloadService>().GetNamedPayloads(m_assetBundleName);
        yield return result.Wait();
        if (!result.IsSuccessful || !result.Data.Payloads.ContainsKey(m_assetBundleName))
        {
            Debug.LogError("Asset bundle url not found for event upsell: " + m_assetBundleName);
            m_fenbeLioMessage = null;
            yield break;
        }

        m_assetBundleDefinition = result.Data.Payloads[m_assetBundleName];

        bool downloading = true;
        // Retries until a download finishes with no error. While offline it waits for the network
        // to return; otherwise it waits one frame. Passing the hash lets later loads of the same
        // URL come from Unity's cache.
        do
        {
            using (WWW request = WWW.LoadFromCacheOrDownload(m_assetBundleDefinition.URL, m_assetBundleDefinition.ParsedHash))
            {
                yield return request;

                if (string.IsNullOrEmpty(request.error))
                    downloading = false;
            }

            if (MelriLor.Core.NetworkState.CurrentState == MelriLor.Core.NetworkState.Status.Offline)
            {
                yield return new WaitWhile(() => { return MelriLor.Core.NetworkState.CurrentState == MelriLor.Core.NetworkState.Status.Offline; });
            }
            else
            {
                yield return null;
            }

        } while (downloading);

        m_bundleDownloaded = true;
        // From here HasUpsellOffer depends only on whether a product was found.
        OnUpsellOfferChanged.Invoke(true);

        //hook up EventTrigger only AFTER the server time has been computed.
        StartCoroutine(TriggerEventAtOfferEnd());
    }


    //-----------------------------------------------------
    private bool ShouldShowUpsell(bool systemInitiated)
    {
        int interval = m_purchased ? m_purchasedUpsellInterval : m_upsellInterval;
        // System-initiated shows happen every interval counts, e.g. interval 5 shows at counter 0,
        // 5, 10. With no product only the first show is allowed. An interval of 0 allows no
        // system-initiated show.
        return
            (!systemInitiated || (interval != 0 && m_upsellCounter % interval == 0)) &&
            (m_product != null || m_upsellCounter == 0);
    }



    //-----------------------------------------------------
    public bool ShowUpsell(bool systemInitiated = false)
    {
        if (m_showingUpsell)
            return true;

        if (m_fenbeLioMessage == null)
            return false;
        
        bool shouldShowUpsell = ShouldShowUpsell(systemInitiated);
        // The coroutine runs even when nothing will display, so the counter still advances and is
        // saved. The return value only says whether anything will show.
        StartCoroutine(ShowUpsellCoroutine(systemInitiated, shouldShowUpsell));
        return shouldShowUpsell;
    }


    //-----------------------------------------------------
    public IEnumerator ShowUpsellCoroutine(bool systemInitiated, bool shouldShowUpsell)
    {
        m_showingUpsell = true;

        // Display waits for InitialiseUpsell to finish. If it never does, this stays suspended and
        // m_showingUpsell stays true.
        yield return new WaitUntil(() => { return m_bundleDownloaded; });

        if (shouldShowUpsell)
        {
            AssetBundle assetBundle = null;

            using (WWW request = WWW.LoadFromCacheOrDownload(m_assetBundleDefinition.URL, m_assetBundleDefinition.ParsedHash))
            {
                yield return request;
                assetBundle = request.assetBundle;
            }

            var requestLoc = assetBundle.LoadAssetAsync<LocalizationDynamicManifest>(LOC_MANIFEST_NAME);
            var requestUpsell = assetBundle.LoadAssetAsync<UpsellManifest>(UPSELL_MANIFEST_NAME);
            // Both manifests load asynchronously side by side. The localization manifest is
            // optional, and its set is removed again before the bundle unloads.
            yield return new WaitUntil(() => { return requestLoc.isDone && requestUpsell.isDone; });

            var extendedLocalizationManifest = requestLoc.asset as LocalizationDynamicManifest;
            if (extendedLocalizationManifest != null)
            {
                yield return Singleton<Localization>.Instance.AddLocalizationSet(extendedLocalizationManifest);
            }
            var upsellManifest = requestUpsell.asset as UpsellManifest;

            State mapState = Singleton<WindowFlow>.Instance.GetState("Map");
            yield return new WaitUntil(() => { return Singleton<WindowFlow>.Instance.ActiveState == mapState; });

            //Event Upsell
            bool showUpsell = upsellManifest.UpsellIntroPrefab != null && m_upsellCounter == 0;
            // The intro plays only on the first show (counter 0) and only if the manifest has an
            // intro prefab. With redirect set, the intro context also carries the product.
            if (showUpsell)
            {
                UpsellContext upsellContext = new UpsellContext();
                upsellContext.UpsellIntroPrefab = upsellManifest.UpsellIntroPrefab;
                upsellContext.UpsellProduct = m_redirectToOffer ? m_product : null;
                State upsellState = Singleton<WindowFlow>.Instance.Trigger("EventUpsell", upsellContext);

                yield return new WaitUntil(() => { return Singleton<WindowFlow>.Instance.ActiveState == upsellState; });
                yield return new WaitUntil(() => { return upsellState.StateHasExited; });
            }

            //Event Offer
            if (m_product != null)
            {
                // The offer opens when the intro was skipped or redirect is on. For example,
                // counter 0 with an intro prefab and redirect off shows only the intro, while
                // counter 5 shows only the offer.
                if (!showUpsell || m_redirectToOffer)
                {
                    EventOfferContext offerContext = new EventOfferContext();
                    offerContext.AssetBundle = assetBundle;
                    offerContext.Graphics = upsellManifest.OfferGraphics;
                    offerContext.OfferProduct = m_product;
                    offerContext.ExpireTime = m_fenbeLioMessage.ExpiryTime;
                    offerContext.OfferShownCount = ++m_upsellShownCounter; //only if it appeared

                    State offerState = Singleton<WindowFlow>.Instance.Trigger("EventOffer", offerContext);

                    yield return new WaitUntil(() => { return Singleton<WindowFlow>.Instance.ActiveState == offerState; });
                    yield return new WaitUntil(() => { return offerState.StateHasExited; });

                    // Once true, the purchase flag stays true even if a later offer is closed
                    // without buying.
                    if (!m_purchased)
                        m_purchased = offerContext.OfferPurchased;

                    // A bought one-off offer is withdrawn: listeners hear false and the product is
                    // dropped, which also makes HasUpsellOffer false.
                    if (m_purchased && m_oneOffPurchase)
                    {
                        OnUpsellOfferChanged.Invoke(false);
                        m_product = null;
                    }
                }
            }

            Singleton<Localization>.Instance.RemoveLocalizationSet(extendedLocalizationManifest);
            // Unloading with true also destroys the loaded assets, and that happens only when a
            // one-off offer has been bought.
            assetBundle.Unload(m_purchased && m_oneOffPurchase);
        }

        // System requests step the counter up by one. A user-initiated show sets it to 1, so with
        // interval 5 the next system show comes at counter 5 and the intro is not replayed.
        if (systemInitiated)
        {
            m_upsellCounter++;
        }
        else
        {
            m_upsellCounter = 1;
        }

        // The record is keyed to the message GUID so SetUpsell can restore it, and it is
        // synchronised at once.
        var lastUpsellObj = new Dictionary<string, object>();
        lastUpsellObj["GUID"] = m_fenbeLioMessage.GUID;
        lastUpsellObj["t"] = m_upsellCounter;
        lastUpsellObj["p"] = m_purchased;
        
        PrivateUserState.SetUserStateData(UpsellCounterKey, lastUpsellObj);
        PrivateUserState.Synchronise(null, false);

        m_showingUpsell = false;
    }


    //-----------------------------------------------------
    public IEnumerator SetupOfferButton(OfferButton button)
    {
        // Waits for any running show, then reloads the bundle to get the button icon. It needs the
        // m_assetBundleDefinition that a successful InitialiseUpsell sets.
        yield return new WaitWhile(() => { return m_showingUpsell; });


        AssetBundle assetBundle = null;
        using (WWW request = WWW.LoadFromCacheOrDownload(m_assetBundleDefinition.URL, m_assetBundleDefinition.ParsedHash))
        {
            yield return request;
            assetBundle = request.assetBundle;
        }

        var requestUpsell = assetBundle.LoadAssetAsync<UpsellManifest>(UPSELL_MANIFEST_NAME);
        yield return requestUpsell;

        var upsellManifest = requestUpsell.asset as UpsellManifest;

        DateTime expires = m_fenbeLioMessage.ExpiryTime;
        // The button receives the icon, the message's expiry time and ShowUpsell as its action.
        button.Init(upsellManifest.OfferButtonIcon, expires, ShowUpsell);
        button.gameObject.SetActive(true);

        // Unloading with false keeps the icon sprite usable after the bundle is released.
        assetBundle.Unload(false);
    }


    //-----------------------------------------------------
    IEnumerator TriggerEventAtOfferEnd()
    {
        DateTime expires = m_fenbeLioMessage.ExpiryTime;
        // Time left is measured against the computed server time. An expiry already past gives a
        // non-positive wait that ends at once.
        TimeSpan timeSpan = expires - MM.Online.Services.TimeService.ComputedCurrentServerTime;

        yield return new WaitForSecondsRealtime((float)timeSpan.TotalSeconds);

        ResetUpsell();

        OnUpsellOfferChanged.Invoke(false);
    }
}
