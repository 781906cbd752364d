/*
 * Keeps the current shadow deal and whether shadow deals are finished in PlayerPrefs, so both
 * survive a restart, and holds the timeline offer counters in memory only, refreshed from each
 * "timeline_offers" message.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using UnityEngine;

/// <summary>
/// Store state: the shadow deal on offer (kept on the device) and the timeline offer counters from
/// the server.
/// </summary>
public class PlayerStateStore
{
	private const string c_shadowDealKey = "ShadowDeal";
	private const string c_shadowDealsFinishedKey = "ShadowDealsFinished";

	public string CurrentShadowDeal { get; private set; }
	public bool FinishedShadowDeals { get; private set; }
	public TimelineOffers TimelineOffers { get; private set; }

	public PlayerStateStore()
	{
		Reset();
		MessageDispatcher.Instance.AddMessageHandler( "timeline_offers", OnTimelineOffersReceived );
	}

	public void Reset()
	{
		CurrentShadowDeal = PlayerPrefs.GetString( c_shadowDealKey );
		// A missing key reads as 0, so shadow deals count as unfinished until
		// SetShadowDealsFinished has stored 1.
		FinishedShadowDeals = PlayerPrefs.GetInt( c_shadowDealsFinishedKey, 0 ) != 0;
		// Only the timeline counters are rebuilt here, so after a reset they read as new until the
		// next message.
		TimelineOffers = new TimelineOffers();
	}

	public void SetShadowDeal( string productIdentifier )
	{
		CurrentShadowDeal = productIdentifier;
		PlayerPrefs.SetString( c_shadowDealKey, productIdentifier );
	}

	public void SetShadowDealsFinished()
	{
		FinishedShadowDeals = true;
		PlayerPrefs.SetInt( c_shadowDealsFinishedKey, 1 );
	}

	private void OnTimelineOffersReceived( IDictionary<string, object> data )
	{
		TimelineOffers.Update( data );
	}
}
