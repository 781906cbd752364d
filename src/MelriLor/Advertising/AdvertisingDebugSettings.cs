/*
 * A ScriptableObject asset of editor-set switches for testing ads: flags that turn banners,
 * interstitials, videos and Kiip on at once, flags for unlimited videos and debug Fyber settings,
 * flags that switch off each ad kind, and string fields choosing an ad unit for phone and tablet
 * banners and interstitials. Nothing in this file reads these values. Each string field carries
 * ConfigValueMetaData attributes, and each attribute pairs a label with a config key.
 */
using UnityEngine;
using MelriLor.Core.Settings;

namespace MelriLor.Advertising
{
    // Proper development tool to test different configs of ads:
    public class AdvertisingDebugSettings : ScriptableObject
    {
        /// <summary>
        /// Every flag starts false, so a new asset changes nothing until a flag is ticked.
        /// </summary>
        public bool EnableBannersImmediately = false;

        public bool EnableInterstitialsImmediately = false;

        public bool EnableVideosImmediately = false;

        public bool EnableKiipImmediately = false;

        public bool EnableUnlimitedVideos = false;

        public bool EnableDebugFyberSettings = false;
        
        // Limit ads to a few specific types rather than letting it load random ones

        public bool DisableBanners              = false;
        public bool DisableInterstitials        = false;
        public bool DisableVideos               = false;

        /// <summary>
        /// The phone and tablet banner fields offer the same labels (HTML, MRAID, iAd, Admob,
        /// Millenial and Default), although the attributes are listed in a different order.
        /// </summary>
        [ConfigValueMetaData("HTML", "PHONE_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "PHONE_BANNER_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("iAd", "PHONE_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Admob", "PHONE_BANNER_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "PHONE_BANNER_MILLENIAL_AD_UNIT_ID")]
        public string                           PhoneBannerAd;
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Millenial", "TABLET_BANNER_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_BANNER_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_BANNER_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("iAd", "TABLET_BANNER_IAD_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "TABLET_BANNER_ADMOB_AD_UNIT_ID")]
        public string                           TabletBannerAd;

        /// <summary>
        /// The interstitial fields add Playhaven and Chartboost and have no iAd entry, so the two
        /// ad kinds offer different sets of networks.
        /// </summary>
        [ConfigValueMetaData("Playhaven", "PHONE_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "PHONE_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "PHONE_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "PHONE_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("Chartboost", "PHONE_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        [ConfigValueMetaData("Admob", "PHONE_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Default", "")]
        public string                           PhoneInterstitialAd;
        [ConfigValueMetaData("Playhaven", "TABLET_INTERSTITIAL_PLAYHAVEN_AD_UNIT_ID")]
        [ConfigValueMetaData("Default", "")]
        [ConfigValueMetaData("Admob", "TABLET_INTERSTITIAL_ADMOB_AD_UNIT_ID")]
        [ConfigValueMetaData("Chartboost", "TABLET_INTERSTITIAL_CHARTBOOST_AD_UNIT_ID")]
        [ConfigValueMetaData("Millenial", "TABLET_INTERSTITIAL_MILLENIAL_AD_UNIT_ID")]
        [ConfigValueMetaData("HTML", "TABLET_INTERSTITIAL_HTML_AD_UNIT_ID")]
        [ConfigValueMetaData("MRAID", "TABLET_INTERSTITIAL_MRAID_AD_UNIT_ID")]
        public string                           TabletInterstitialAd;
    }
}
