/*
 * Turns Unity's device language into the language tag sent in request headers, through a single
 * switch.
 */
namespace MM.Online
{
    using UnityEngine;

    public static class SystemLanguageHeaderMappings
    {
        /// <summary>
        /// The Accept-Language value for a device language; a language without a mapping asks for English.
        /// </summary>
        public static string GetHeaderStringFromSystemLanguage(SystemLanguage language)
        {
            // The tags are two-letter language codes, except for Chinese, which carries a script
            // subtag in place of a region.
            switch (language)
            {
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Italian: return "it";
                case SystemLanguage.Spanish: return "es";
                case SystemLanguage.Portuguese: return "pt";
                case SystemLanguage.Russian: return "ru";
                case SystemLanguage.Japanese: return "ja";
                case SystemLanguage.Korean: return "ko";
                // Plain Chinese falls through to the Simplified tag, so Chinese and
                // ChineseSimplified both send zh-Hans.
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified: return "zh-Hans";
                case SystemLanguage.ChineseTraditional: return "zh-Hant";
                case SystemLanguage.Turkish: return "tr";
                case SystemLanguage.Dutch: return "nl";
                default: return "en";
            }
        }
    }
}
