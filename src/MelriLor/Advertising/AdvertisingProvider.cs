using System;
using UnityEngine;

// Classes to wrap all ads go here. Note: they should be an abstract class, rather than an interface
// UnityScript has issues with C# interfaces

namespace MelriLor.Advertising
{
    /// <summary>
    /// Base class for each ad network. Providers are assets that Advertising loads through
    /// ConfigManager and then queries in list order.
    /// </summary>
    public abstract class AdvertisingProvider : ScriptableObject
    {
        public abstract event Action InterstitialReady;

        public abstract event Action VideoReady;

        public abstract void StartSession();

        public abstract void EndSession();

        public abstract string GetVersion();

        /// <summary>
        /// May return null. Advertising then tries the next provider and keeps the first non-null
        /// banner.
        /// </summary>
        public abstract Banner GetBanner(Banner.AdPosition position);

        public abstract void CacheInterstitial();

        /// <summary>
        /// Advertising keeps the first ad whose State is Ready. If none is Ready, it returns the
        /// last provider's result.
        /// </summary>
        public abstract Interstitial GetInterstitial();

        public abstract bool CanRequestVideos();

        public abstract void CacheVideo(string placementId);

        public abstract Video GetVideo();

        public abstract void SetUserId(string userId);
    }
}
