/*
 * Adapts the IronSource SDK to the AdvertisingProvider interface for interstitials, rewarded
 * videos, offerwall and banners. StartSession initialises the SDK once, registering the configured
 * ad units and subscribing to SDK events. Those event handlers then drive all provider state: a
 * small state machine for the single interstitial, a nullable availability flag plus a
 * per-placement map of video objects for rewarded video, a flag for offerwall availability, and
 * one current banner. Callers poll availability, ask for ad objects, and receive readiness, reward
 * and offerwall notifications through the overridden events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Advertising
{
	public class IronSourceProvider : AdvertisingProvider
	{
		/// <summary>
		/// These are the configurable ad formats; each maps to an SDK ad-unit string through
		/// m_adUnitMappings.
		/// </summary>
		public enum AdUnit
		{
			Interstitial,
			RewardedVideo,
			OfferWall,
			Banner,
		}

		/// <summary>
		/// Tracks the one interstitial load cycle. CacheInterstitial moves NoAdRequested to
		/// Requesting, the ready event moves it to Ready, and the opened or show-succeeded events
		/// move it to Showing. Closing, a load failure or a show failure all return it to
		/// NoAdRequested.
		/// </summary>
		private enum InterstitialRequestState
		{
			NoAdRequested,
			Requesting,
			Ready,
			Showing,
		}

		[SerializeField]
		private string			m_appKey = String.Empty;

		/// <summary>
		/// Only these formats are passed to the SDK at init. CacheInterstitial returns NotSupported
		/// unless Interstitial is listed, and listing OfferWall turns on client-side callbacks.
		/// </summary>
		[SerializeField]
		private AdUnit[]		m_adFormatsToInitialise = new AdUnit[]
		{
			AdUnit.RewardedVideo,
		};

		/// <summary>
		/// An error with one of these codes invalidates every tracked video, not only the one that
		/// was showing; see OnRewardedVideoShowError.
		/// </summary>
		private HashSet<int> m_errorCodesForVideoInvalidation = new HashSet<int>()
		{
			509,		// NoAdsToShow (mediation)
			520,		// NoInternetConnection
		};

		private readonly Dictionary<AdUnit, string>	m_adUnitMappings = new Dictionary<AdUnit, string>()
		{
			{ AdUnit.Interstitial,	IronSourceAdUnits.INTERSTITIAL },
			{ AdUnit.OfferWall,		IronSourceAdUnits.OFFERWALL },
			{ AdUnit.RewardedVideo,	IronSourceAdUnits.REWARDED_VIDEO },
			{ AdUnit.Banner,		IronSourceAdUnits.BANNER },
		};

		/// <summary>
		/// Set before the SDK init, so StartSession initialises and subscribes to events only once,
		/// however many sessions start.
		/// </summary>
		private bool						m_initialised;
		private InterstitialRequestState	m_interstitialstate;
		/// <summary>
		/// Holds video objects keyed by placement id. The comparer makes lookups ignore case,
		/// matching the case-insensitive placement check in OnRewardedVideoRewarded.
		/// </summary>
		private Dictionary<string, IronSourceVideo> m_activeVideos = new Dictionary<string, IronSourceVideo>( StringComparer.OrdinalIgnoreCase );

		/// <summary>
		/// Stays null until the SDK first reports rewarded-video availability; IsVideoAvailable
		/// treats null as unavailable.
		/// </summary>
		private bool?						m_videoAvailable;
		private bool						m_offerwallAvailable;

		/// <summary>
		/// The interstitial object handed out by GetInterstitial. It is cleared when the ad closes
		/// or fails to show, so a fresh one is created next time.
		/// </summary>
		private IronSourceInterstitial			m_cachedInterstitial;
		private IronSourceBanner				m_currentBanner;

		/// <summary>
		/// Initialises on the first call and then resumes the SDK; EndSession pauses it again.
		/// </summary>
		public override void StartSession()
		{
			InitialiseIfNecessary();
			IronSource.Agent.onApplicationPause( false );
		}

		public override void EndSession()
		{
			IronSource.Agent.onApplicationPause( true );
		}

		public override string GetVersion()
		{
			return IronSource.pluginVersion();
		}

		/// <summary>
		/// Only one banner exists at a time. If one is already held, it is returned unchanged and
		/// the new position, size and placement are ignored. A capped named placement leaves
		/// m_currentBanner null, so null is returned. The object is created before loadBanner is
		/// called, so the load events can find it.
		/// </summary>
		public override Banner LoadBanner( Banner.AdPosition position, Banner.AdSize size, string placementId )
		{
			if ( m_currentBanner == null )
			{
				if ( String.IsNullOrEmpty( placementId ) || !IronSource.Agent.isBannerPlacementCapped( placementId ) )
				{
					m_currentBanner = new IronSourceBanner( position, size, this );
					if ( String.IsNullOrEmpty( placementId ) )
					{
						// The size is mapped through IRONSOURCE_SIZES, and any position other than
						// Top is sent as bottom.
						IronSource.Agent.loadBanner( IronSourceBanner.IRONSOURCE_SIZES[ size ], position == Banner.AdPosition.Top ? IronSourceBannerPosition.TOP : IronSourceBannerPosition.BOTTOM );
					}
					else
					{
						IronSource.Agent.loadBanner( IronSourceBanner.IRONSOURCE_SIZES[ size ], position == Banner.AdPosition.Top ? IronSourceBannerPosition.TOP : IronSourceBannerPosition.BOTTOM, placementId );
					}
				}
			}
			return m_currentBanner;
		}

		public override Banner GetExistingBanner()
		{
			return m_currentBanner;
		}

		/// <summary>
		/// While a banner is still loading, destruction is deferred by marking it to be destroyed
		/// on show. Otherwise the SDK banner is destroyed, the object is marked destroyed and then
		/// released, so LoadBanner can create a new one.
		/// </summary>
		public void DestroyBanner()
		{
			if ( m_currentBanner != null )
			{
				if ( m_currentBanner.State != Banner.AdState.Loading )
				{
					IronSource.Agent.destroyBanner();
					if ( m_currentBanner != null )
					{
						m_currentBanner.SetDestroyed();
					}
					m_currentBanner = null;
				}
				else
				{
					m_currentBanner.SetDestroyOnShow();
				}
			}
		}

		/// <summary>
		/// The checks run in this order. Ready for this placement, or showing, gives
		/// AdAlreadyCached. An unconfigured format gives NotSupported. An idle state starts a load
		/// and gives SendingRequest. Anything else gives RequestStillInProgress. Example: with the
		/// state Ready but the placement capped, the first check fails; the state is not
		/// NoAdRequested, so the result is RequestStillInProgress and no reload starts.
		/// </summary>
		public override CacheAdResponse CacheInterstitial( string placementId )
		{
			if ( IsInterstitialReady( placementId ) || m_interstitialstate == InterstitialRequestState.Showing )
			{
				return CacheAdResponse.AdAlreadyCached;
			}
			else if ( Array.IndexOf( m_adFormatsToInitialise, AdUnit.Interstitial ) < 0 )
			{
				return CacheAdResponse.NotSupported;
			}
			else if ( m_interstitialstate == InterstitialRequestState.NoAdRequested )
			{
				IronSource.Agent.loadInterstitial();
				m_interstitialstate = InterstitialRequestState.Requesting;
				return CacheAdResponse.SendingRequest;
			}

			return CacheAdResponse.RequestStillInProgress;
		}

		/// <summary>
		/// Ready means a load has completed and the SDK does not cap this placement. The load
		/// itself is not tied to any placement.
		/// </summary>
		public override bool IsInterstitialReady( string placementId )
		{
			return m_interstitialstate == InterstitialRequestState.Ready && !IronSource.Agent.isInterstitialPlacementCapped( placementId );
		}

		/// <summary>
		/// Reuses the cached object while it is still Ready and creates one only when none is
		/// cached. If a cached object exists in any other state, this returns null until a close or
		/// show-failure event clears it.
		/// </summary>
		public override Interstitial GetInterstitial( string placementId )
		{
			if ( IsInterstitialReady( placementId ) )
			{
				if ( m_cachedInterstitial != null && m_cachedInterstitial.State == Interstitial.AdState.Ready )
				{
					return m_cachedInterstitial;
				}
				else if ( m_cachedInterstitial == null )
				{
					m_cachedInterstitial = new IronSourceInterstitial( placementId );
					return m_cachedInterstitial;
				}
			}

			return null;
		}

		public override bool CanRequestVideos()
		{
			return true;
		}

		/// <summary>
		/// Issues no SDK request, because availability arrives only through the availability event.
		/// It just reports AdAlreadyCached or RequestStillInProgress.
		/// </summary>
		public override CacheAdResponse CacheVideo( string placementId )
		{
			if ( IsVideoAvailable( placementId ) )
			{
				return CacheAdResponse.AdAlreadyCached;
			}
			return CacheAdResponse.RequestStillInProgress;
		}

		/// <summary>
		/// Returns the tracked video for the placement while it is still Ready. Otherwise, if video
		/// is available, it stores and returns a fresh Ready object, overwriting any entry that is
		/// Showing or Shown.
		/// </summary>
		public override Video GetVideo( string placementId )
		{
			IronSourceVideo video = null;
			if ( m_activeVideos.TryGetValue( placementId, out video ) && video.State == Video.AdState.Ready )
			{
				return video;
			}

			if ( IsVideoAvailable( placementId ) )
			{
				IronSourceVideo newVideo = new IronSourceVideo()
				{
					State = Video.AdState.Ready,
					PlacementId = placementId,
				};

				m_activeVideos[ placementId ] = newVideo;
				return newVideo;
			}

			return null;
		}

		public override bool IsVideoAvailable( string placementId )
		{
			return m_videoAvailable.HasValue && m_videoAvailable.Value && !IronSource.Agent.isRewardedVideoPlacementCapped( placementId );
		}

		/// <summary>
		/// Returns availability queried again after the show call, not whether showing succeeded.
		/// </summary>
		public override bool ShowOfferwall( string placementId = null )
		{
			if ( IronSource.Agent.isOfferwallAvailable() )
			{
				if ( String.IsNullOrEmpty( placementId ) )
				{
					IronSource.Agent.showOfferwall();
				}
				else
				{
					IronSource.Agent.showOfferwall( placementId );
				}
			}

			return IronSource.Agent.isOfferwallAvailable();
		}

		public override void LoadOfferCredits()
		{
			IronSource.Agent.getOfferwallCredits();
		}

		/// <summary>
		/// Returns the value cached from the availability event, whereas ShowOfferwall queries the
		/// SDK directly.
		/// </summary>
		public override bool IsOfferwallAvailable()
		{
			return m_offerwallAvailable;
		}

		public override void SetUserId( string userId )
		{
			IronSource.Agent.setDynamicUserId( userId );
		}

		/// <summary>
		/// Creates an IronSourceEvents object under the Advertising instance when the scene has
		/// none. The handlers below subscribe to that type's static events.
		/// </summary>
		private void InitialiseIfNecessary()
		{
			if ( !m_initialised )
			{
				m_initialised = true;
				IronSourceEvents eventGameObject = UnityEngine.Object.FindObjectOfType< IronSourceEvents >();
				if ( eventGameObject == null )
				{
					GameObject eventsGameObject = new GameObject( "IronSourceEvents", typeof(IronSourceEvents) );
					eventsGameObject.transform.SetParent( Advertising.Instance.transform );
				}

				string[] adUnits = BuildAdUnitsArray();

				// Client-side callbacks are turned on before init, and only when the offerwall is
				// among the configured formats.
				if ( Array.Exists( m_adFormatsToInitialise, af => af == AdUnit.OfferWall ) )
				{
					IronSourceConfig.Instance.setClientSideCallbacks( true );
				}

				IronSource.Agent.init( m_appKey, adUnits );
				IronSource.Agent.shouldTrackNetworkState( true );

				// Handlers are added after init inside the m_initialised guard, so each is
				// subscribed only once.
				IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAvaliabilityChange;
				IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoShowError;
				IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoRewarded;
				IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoClosed;

				IronSourceEvents.onInterstitialAdClickedEvent += OnInterstitialClicked;
				IronSourceEvents.onInterstitialAdLoadFailedEvent += OnInterstitialLoadFailed;
				IronSourceEvents.onInterstitialAdReadyEvent += OnInterstitialReady;
				IronSourceEvents.onInterstitialAdOpenedEvent += OnInterstitialOpened;
				IronSourceEvents.onInterstitialAdClosedEvent += OnInterstitialClosed;
				IronSourceEvents.onInterstitialAdShowFailedEvent += OnInterstitialShowFailed;
				IronSourceEvents.onInterstitialAdShowSucceededEvent += OnInterstitialShowSucceeded;

				// Banner events
				IronSourceEvents.onBannerAdLoadedEvent += OnBannerLoaded;
				IronSourceEvents.onBannerAdLoadFailedEvent += OnBannerLoadFailed;
				IronSourceEvents.onBannerAdClickedEvent += OnBannerClicked;

				IronSourceEvents.onOfferwallAdCreditedEvent += OnOfferwallAdCredited;
				IronSourceEvents.onOfferwallAvailableEvent += OnOfferwallAvailabilityChanged;
				IronSourceEvents.onOfferwallClosedEvent += OnOfferwallClosed;
				IronSourceEvents.onOfferwallOpenedEvent += OnOfferwallOpened;
				IronSourceEvents.onOfferwallShowFailedEvent += OnOfferwallShowFailed;
			}
		}

		/// <summary>
		/// Maps each configured format to its SDK string and drops duplicates through the HashSet.
		/// Example: {RewardedVideo, RewardedVideo, Banner} yields two strings. The result follows
		/// the set's enumeration order, not the configured order.
		/// </summary>
		private string[] BuildAdUnitsArray()
		{
			HashSet<string> adUnitSet = new HashSet<string>( Array.ConvertAll( m_adFormatsToInitialise, au => m_adUnitMappings[ au ] ) );
			string[] adUnitArray = new string[ adUnitSet.Count ];

			adUnitSet.CopyTo( adUnitArray );

			return adUnitArray;
		}

		private void OnInterstitialShowSucceeded()
		{
			m_interstitialstate = InterstitialRequestState.Showing;
		}

		/// <summary>
		/// A show failure resets the state to idle and invalidates the handed-out object, so the
		/// next CacheInterstitial can load again.
		/// </summary>
		private void OnInterstitialShowFailed( IronSourceError obj )
		{
			m_interstitialstate = InterstitialRequestState.NoAdRequested;
			if ( m_cachedInterstitial != null )
			{
				m_cachedInterstitial.State = Interstitial.AdState.Invalid;
				m_cachedInterstitial = null;
			}
		}

		private void OnInterstitialClosed()
		{
			m_interstitialstate = InterstitialRequestState.NoAdRequested;
			if ( m_cachedInterstitial != null )
			{
				m_cachedInterstitial.State = Interstitial.AdState.Finished;
				m_cachedInterstitial = null;
			}
		}

		private void OnInterstitialOpened()
		{
			m_interstitialstate = InterstitialRequestState.Showing;
		}

		/// <summary>
		/// The state is set to Ready before InterstitialReady is raised, so listeners that call
		/// IsInterstitialReady see true.
		/// </summary>
		private void OnInterstitialReady()
		{
			m_interstitialstate = InterstitialRequestState.Ready;
			if ( InterstitialReady != null )
			{
				InterstitialReady();
			}
		}

		private void OnInterstitialLoadFailed( IronSourceError obj )
		{
			m_interstitialstate = InterstitialRequestState.NoAdRequested;
		}

		private void OnInterstitialClicked()
		{
			if ( m_cachedInterstitial != null )
			{
				m_cachedInterstitial.OnClicked();
			}
		}

		/// <summary>
		/// The event carries no placement, so every video still Showing becomes Shown.
		/// IronSourceVideo then reports Shown as Finished once a reward state has been recorded.
		/// </summary>
		private void OnRewardedVideoClosed()
		{
			foreach ( KeyValuePair< string, IronSourceVideo > video in m_activeVideos )
			{
				IronSourceVideo ivideo = video.Value;
				if ( ivideo.State == Video.AdState.Showing )
				{
					ivideo.State = Video.AdState.Shown;
				}
			}
		}

		/// <summary>
		/// Calls Skipped(false) on each tracked video whose placement matches, ignoring case. It
		/// then forwards the placement, reward name and amount to listeners.
		/// </summary>
		private void OnRewardedVideoRewarded( IronSourcePlacement placementDetails )
		{
			foreach ( KeyValuePair< string, IronSourceVideo > video in m_activeVideos )
			{
				IronSourceVideo ivideo = video.Value;
				if ( ivideo.PlacementId.Equals( placementDetails.getPlacementName(), StringComparison.OrdinalIgnoreCase ) )
				{
					ivideo.Skipped( false );
				}
			}

			if ( RewardedVideoRewarded != null )
			{
				RewardedVideoRewarded( placementDetails.getPlacementName(), placementDetails.getRewardName(), placementDetails.getRewardAmount() );
			}
		}

		/// <summary>
		/// Invalidates and removes the video that is showing, or every tracked video when the error
		/// code is in m_errorCodesForVideoInvalidation. Keys are collected first and removed after
		/// the loop, because a Dictionary cannot be changed while it is being enumerated.
		/// </summary>
		private void OnRewardedVideoShowError( IronSourceError error )
		{
			List< string > toRemove = new List< string >();

			bool invalidateAll = m_errorCodesForVideoInvalidation.Contains( error.getErrorCode() );
			foreach ( KeyValuePair< string, IronSourceVideo > video in m_activeVideos )
			{
				IronSourceVideo ivideo = video.Value;
				if ( invalidateAll || ivideo.State == Video.AdState.Showing)
				{
					ivideo.State = Video.AdState.Invalid;
					toRemove.Add( video.Key );
				}
			}

			toRemove.ForEach( key =>
			{
				m_activeVideos.Remove( key );
			});
		}

		/// <summary>
		/// Stores the availability. On a loss, only Ready videos are invalidated and removed,
		/// leaving Showing or Shown ones alone. VideoReady fires on every true report, including
		/// repeated ones.
		/// </summary>
		private void OnRewardedVideoAvaliabilityChange( bool available )
		{
			m_videoAvailable = available;
			if (!available)
			{
				List<string> toRemove = new List< string >();
				foreach ( KeyValuePair< string, IronSourceVideo > video in m_activeVideos )
				{
					if ( video.Value.State == Video.AdState.Ready )
					{
						video.Value.State = Video.AdState.Invalid;
						toRemove.Add( video.Key );
					}
				}
				toRemove.ForEach( key =>
				{
					m_activeVideos.Remove( key );
				});
			}
			if ( available && VideoReady != null )
			{
				VideoReady();
			}
		}

		private void OnBannerLoaded()
		{
			if ( m_currentBanner != null )
			{
				m_currentBanner.SetLoaded();
			}
		}

		/// <summary>
		/// The banner is released on failure, so LoadBanner can create a new one.
		/// </summary>
		private void OnBannerLoadFailed( IronSourceError error )
		{
			if ( m_currentBanner != null )
			{
				m_currentBanner.SetLoadFailed( error );
			}
			m_currentBanner = null;
		}

		private void OnBannerClicked()
		{
			if ( m_currentBanner != null )
			{
				m_currentBanner.OnClicked();
			}
		}

		/// <summary>
		/// Credits are parsed only when a listener is attached. Each value must be a string that
		/// int.TryParse accepts; otherwise 0 is passed. Example: a dictionary with credits "5" and
		/// no totalCredits yields (5, 0).
		/// </summary>
		private void OnOfferwallAdCredited( Dictionary<string, object> creditDict )
		{
			if ( OfferwallAdCredited != null )
			{
				int creditAmount = 0;
				int totalCredits = 0;

				object amount;
				if ( creditDict.TryGetValue( "credits", out amount ) && amount is string )
				{
					int.TryParse( amount as string, out creditAmount );
				}
				object total;
				if ( creditDict.TryGetValue( "totalCredits", out total ) && total is string )
				{
					int.TryParse( total as string, out totalCredits );
				}

				OfferwallAdCredited( creditAmount, totalCredits );
			}
		}

		private void OnOfferwallOpened()
		{
			if ( OfferwallOpened != null )
			{
				OfferwallOpened();
			}
		}

		private void OnOfferwallClosed()
		{
			if ( OfferwallClosed != null )
			{
				OfferwallClosed();
			}
		}

		/// <summary>
		/// Raises OfferwallClosed just as a normal close would, then logs the SDK error code and
		/// description.
		/// </summary>
		private void OnOfferwallShowFailed( IronSourceError error )
		{
			OnOfferwallClosed();
			Log.Error( "IS: Offerwall failed to show - {0}: {1}", error.getCode(), error.getDescription() );
		}

		private void OnOfferwallAvailabilityChanged( bool available )
		{
			m_offerwallAvailable = available;
		}

		/// <summary>
		/// These provider events are raised only from the SDK handlers above.
		/// </summary>
		public override event Action InterstitialReady;
		public override event Action VideoReady;
		public override event Action< string, string, int > RewardedVideoRewarded;
		public override event Action OfferwallOpened;
		public override event Action OfferwallClosed;
		public override event Action< int, int > OfferwallAdCredited;
	}
}
