using System;
using System.Collections.Generic;

using UnityEngine;

using MelriLor.Core;
using MelriLor.Core.Collections;

namespace MelriLor.Advertising
{
    [Serializable]
    public class SinglePlatformCollection_Providers : SinglePlatformCollection<AdvertisingProvider>
    {
    }

    [Serializable]
    public class PlatformSpecificCollection_Providers : PlatformSpecificCollection<SinglePlatformCollection_Providers, AdvertisingProvider>
    {
    }

    public class Advertising : Singleton<Advertising>
    {
        public PlatformSpecificCollection_Providers ProviderCollection;
        [HideInInspector]
        public List<AdvertisingProvider> Providers = new List<AdvertisingProvider>();

        public static event Action InterstitialReady;

        public static event Action VideoReady;

        void Start()
        {
            this.Providers = ConfigManager.Instance.GetConfigs<AdvertisingProvider>();
            Log.Debug(string.Format("Platform is {0}, num providers = {1}", Application.platform, this.Providers.Count));
#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID || UNITY_WP8 || UNITY_WINRT || UNITY_WSA_10_0
            StartSession();

            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.InterstitialReady += new Action(this.HandleInterstitialReadyEvent);
                provider.VideoReady += new Action(this.HandleVideoReadyEvent);
            }
#endif
        }

        // Pause support. Unpausing the app will trigger a session start.
        void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                EndSession();
            }
            else
            {
                StartSession();
            }
        }

        public static void StartSession()
        {
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.StartSession();
            }
        }

        public static void EndSession()
        {
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.EndSession();
            }
        }

        // Return a Banner ad. If this ad type is not enabled for a particular platform/distribution release, it will return null.
        // Position parameter determines where the ad will be shown on the screen.
        public static Banner GetBanner(Banner.AdPosition position)
        {
            Banner ad = null;
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                ad = provider.GetBanner(position);
                if (ad != null)
                {
                    break;
                }
            }
            return ad;
        }

        // If the distribution platform supports interstitial ads, it will begin an asynchronous cache operation. 
        public static void CacheInterstitial()
        {
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.CacheInterstitial();
            }
        }

        // Return an Interstitial ad, if one is currently cached. If a cached ad is not available or not supported by this platform/distribution release, it will return null.
        // If an interstitial ad is returned, call CacheInterstitial again to start caching the ad for the next time it may be needed.
        public static Interstitial GetInterstitial()
        {
            Interstitial ad = null;
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                ad = provider.GetInterstitial();
                if (ad != null && (ad.State == Interstitial.AdState.Ready))
                {
                    break;
                }
            }
            return ad;
        }

        void HandleInterstitialReadyEvent()
        {
            if (InterstitialReady != null)
            {
                InterstitialReady();
            }
        }

        // Check whether or not the distribution platform supports Video ads for rewards. This can change during the lifetime of the app, e.g. if we're on an Amazon device and the Amazon store loads.
        // This determines if the game should show Video Reward ad buttons. Player notifications for new Video ads should also depend on calling this function.
        public static bool CanRequestVideos()
        {
            bool bResult = false;
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                if (provider.CanRequestVideos())
                {
                    bResult = true;
                }
            }
            return bResult;
        }

        // If the distribution platform supports Video ads, it will begin an asynchronous cache operation. 
        public static void CacheVideo(string placementId)
        {
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.CacheVideo(placementId);
            }
        }

        // Return a Video ad, if one is currently cached. If a cached ad is not available or not supported by this platform/distribution release, it will return null.
        // If a Video ad is returned, call CacheVideo again to start caching the ad for the next time it may be needed.
        public static Video GetVideo()
        {
            Video ad = null;
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                ad = provider.GetVideo();
                if (ad != null && ad.State == Video.AdState.Ready)
                {
                    break;
                }
            }
            return ad;
        }

        void HandleVideoReadyEvent()
        {
            if (VideoReady != null)
            {
                VideoReady();
            }
        }

        // Notify Advertising about the user's unique identifier. 
        public static void SetUserId(string userId)
        {
            foreach (AdvertisingProvider provider in Singleton<Advertising>.Instance.Providers)
            {
                provider.SetUserId(userId);
            }
        }
    }
}
