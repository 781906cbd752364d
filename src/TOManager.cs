/*
 * Decides whether a timeline offer may be shown and, if so, requests one from the store and
 * presents it through the window flow. ShowOffer checks the action and daily show limits, then
 * starts a coroutine. That coroutine sends the predicted 28-day spend, matches the returned
 * product in the catalogue, and triggers the EventOffer state once the alliance buttons window is
 * enabled.
 */
using UnityEngine;
using MelriLor;
using System.Collections;

using MM.Online;

using MelriLor.Core;
using MelriLor.Store;

using System.Collections.Generic;
using Definitions;


public class TOManager : SceneSingleton<TOManager>
{
    public bool HasOfferToShow
    {
        get
        {
            TimelineOffers offers = PlayerState.Instance.Store.TimelineOffers;

            MM.Log.DebugYellow( "MMTOBattleCount {0}", offers.CurrentActions );
            MM.Log.DebugYellow( "MMTORequiredActions {0}", offers.RequiredActions );
            MM.Log.DebugYellow( "MMTODailyShowCount {0}", offers.CurrentShowCount );
            MM.Log.DebugYellow( "MMTOMaxDailyShowCount {0}", offers.MaxDailyShowCount );

            // Both limits must hold: 5 actions against 5 required passes, but 2 shows against a
            // daily maximum of 2 fails.
            bool valid1 = offers.CurrentActions >= offers.RequiredActions;
            bool valid2 = offers.CurrentShowCount < offers.MaxDailyShowCount;
            bool valid = valid1 && valid2;

            return valid;
        }
    }

    public bool ShowOffer()
    {
        if( !HasOfferToShow )
            return false;

        StartCoroutine( TimelineOfferShowRequest() );

        // True means the request was started, not that an offer will appear.
        return true;
    }

	public IEnumerator TimelineOfferShowRequest()
    {
        // This is 0 if Play Games stats were never fetched.
        float predictedSpend = PlatformServices.Instance.PlayerStats.PredictedSpend28Days;
        TimelineOfferViewRequest request = Store.TimelineOfferShow( predictedSpend );
        yield return request;

        if( request.IsSuccessful )
        {
            State offerState;

            var offer = new EventOfferContext();
            var products = StoreManager.Instance.Catalogue.Products;
            var product = products.Find( x => x.Name == request.ProductId );
            // A product ID missing from the catalogue ends the coroutine without showing anything.
            if( product == null )
                yield break;

            offer.OfferProduct = new MMStoreProduct( product, request.Reward );
            offer.Graphics = GameManifest.Instance.TimelineOfferManifest.GetRandomOfferGraphics();
            offer.ExpireTime = request.Expires;

            // Wait for reward claims
            yield return new WaitUntil( () => { return CampaignAllianceButtons.WindowEnabled; } );

            offerState = WindowFlow.Instance.Trigger( "EventOffer", offer );

            // The coroutine finishes only after the triggered state has become active and then
            // exited.
            yield return new WaitUntil( () => { return WindowFlow.Instance.ActiveState == offerState; } );
            yield return new WaitUntil( () => { return offerState.StateHasExited; } );
        }
    }
}
