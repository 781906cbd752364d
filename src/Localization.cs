/*
 * Keeps the game's translation tables as an ordered list of localization sets and turns string ids
 * into text for the chosen language. Awake builds and synchronously loads a base set from the
 * "BaseLocalization" resource. InitialiseAsync then rebuilds the list with the game manifest's set
 * plus that base set and reloads them. Other manifests are added or removed at runtime and
 * re-sorted by SortingOrder. Every Translate variant walks the list in order and returns the first
 * hit, so list order decides which set overrides which. The chosen language is persisted under the
 * "language" key, and its HTTP Accept-Language value is pushed to the online server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MM;
using MM.Online;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

/// <summary>
/// Application-wide localization.
/// </summary>
/// <remarks>Localization is done in stages. A base or system level in the "manifest resources", which are clobbered over and over at a game level based. Then an 'add in' or patch. e.g. happens with MULTIGACHA</remarks>
public class Localization : Singleton<Localization>
{
	/// <summary>
	/// Filled in by the Load coroutines, because an IEnumerator cannot return a value to its
	/// caller.
	/// </summary>
	public class LocLoadResult
	{
		public bool Successful;
	}

	/// <summary>
	/// Display title and HTTP Accept-Language value for one internal language name, such as
	/// "french".
	/// </summary>
	public class LanguageDetails
	{
		public string Title;
		/// <summary>
		/// Accept-Language weights: "fr,en;q=0.7,*;q=0.5" asks for French first, English at 0.7,
		/// then anything else at 0.5.
		/// </summary>
		public string AcceptHeader;
	}

    /// <summary>
    /// Set to null by InitialiseAsync so that Load cannot take its "already current" shortcut; Load
    /// sets it again only when at least one set loads.
    /// </summary>
    private string m_currentLanguage;
    /// <summary>
    /// The current language.
    /// </summary>
    public string CurrentLanguage
    {
        get { return m_currentLanguage; }
        private set { m_currentLanguage = value; }
    }

    /// <summary>
    /// This is true when no saved "language" key exists, meaning the player has not chosen a
    /// language explicitly.
    /// </summary>
    public bool IsSystemDefault
    {
        get { return !KeyValueStorage.Contains("language"); }
    }

    // handling for multiple localization sets. 
    private List<LocalizationSet> m_localizationSets = new List<LocalizationSet>();
    /// <summary>
    /// Created once in Awake from the built-in resource and carried over each time InitialiseAsync
    /// rebuilds the list.
    /// </summary>
    private LocalizationSet m_baseLocSet;

    private List<string> mSupportedLanguages;
    /// <summary>
    /// Built lazily on first read by letting every set append its languages to one list; it is
    /// never rebuilt, so sets added or removed afterwards do not change the cached result.
    /// </summary>
    public List<string> SupportedLanguages
    {
        get
        {
            if (mSupportedLanguages == null)
            {
                mSupportedLanguages = new List<string>();

                int count = m_localizationSets.Count;
                for (int i = 0; i < count; i++) 
                {
                    m_localizationSets[i].GetSupportedLanguages(mSupportedLanguages);
                }                
            }

            return mSupportedLanguages;
        }
    }

    /// <summary>
    /// Keys must match the names GetSystemLocale returns and the names stored under "language"; a
    /// missing key falls back in GetLanguageDetail.
    /// </summary>
    private Dictionary<string, LanguageDetails> m_languageDetails = new Dictionary<string, LanguageDetails>
    {
        {
            "english",
            new LanguageDetails
            {
                Title = "ENGLISH",
                AcceptHeader = "en,*;q=0.5"
            }
        },
        {
            "french",
            new LanguageDetails
            {
                Title = "FRENCH",
                AcceptHeader = "fr,en;q=0.7,*;q=0.5"
            }
        },
        {
            "italian",
            new LanguageDetails
            {
                Title = "ITALIAN",
                AcceptHeader = "it,en;q=0.7,*;q=0.5"
            }
        },
        {
            "german",
            new LanguageDetails
            {
                Title = "GERMAN",
                AcceptHeader = "de,en;q=0.7,*;q=0.5"
            }
        },
        {
            "spanish",
            new LanguageDetails
            {
                Title = "SPANISH",
                AcceptHeader = "es,en;q=0.7,*;q=0.5"
            }
        },
        {
            "portuguese",
            new LanguageDetails
            {
                Title = "PORTUGUESE",
                AcceptHeader = "pt,en;q=0.7,*;q=0.5"
            }
        },
        {
            "russian",
            new LanguageDetails
            {
                Title = "RUSSIAN",
                AcceptHeader = "ru,en;q=0.7,*;q=0.5"
            }
        },
        {
            "chinese_simplified",
            new LanguageDetails
            {
                Title = "CHINESE_SIMPLIFIED",
                AcceptHeader = "zh-CN,en;q=0.7,*;q=0.5"
            }
        },
        {
            "chinese_traditional",
            new LanguageDetails
            {
                Title = "CHINESE_TRADITIONAL",
                AcceptHeader = "zh-TW,en;q=0.7,*;q=0.5"
            }
        },
        {
            "japanese",
            new LanguageDetails
            {
                Title = "JAPANESE",
                AcceptHeader = "ja,en;q=0.7,*;q=0.5"
            }
        },
        {
            "korean",
            new LanguageDetails
            {
                Title = "KOREAN",
                AcceptHeader = "ko,en;q=0.7,*;q=0.5"
            }
        },
        {
            "danish",
            new LanguageDetails
            {
                Title = "DANISH",
                AcceptHeader = "da,en;q=0.7,*;q=0.5"
            }
        },
        {
            "dutch",
            new LanguageDetails
            {
                Title = "DUTCH",
                AcceptHeader = "nl,en;q=0.7,*;q=0.5"
            }
        },
        {
            "finnish",
            new LanguageDetails
            {
                Title = "FINNISH",
                AcceptHeader = "fi,en;q=0.7,*;q=0.5"
            }
        },
        {
            "indonesian",
            new LanguageDetails
            {
                Title = "INDONESIAN",
                AcceptHeader = "id,en;q=0.7,*;q=0.5"
            }
        },
        {
            "norwegian",
            new LanguageDetails
            {
                Title = "NORWEGIAN",
                AcceptHeader = "no,en;q=0.7,*;q=0.5"
            }
        },
        {
            "turkish",
            new LanguageDetails
            {
                Title = "TURKISH",
                AcceptHeader = "tr,en;q=0.7,*;q=0.5"
            }
        },
        {
            "vietnamese",
            new LanguageDetails
            {
                Title = "VIETNAMESE",
                AcceptHeader = "vi,en;q=0.7,*;q=0.5"
            }
        },
        {
            "swedish",
            new LanguageDetails
            {
                Title = "SWEDISH",
                AcceptHeader = "sv,en;q=0.7,*;q=0.5"
            }
        },
        {
            "arabic",
            new LanguageDetails
            {
                Title = "ARABIC",
                AcceptHeader = "ar,en;q=0.7,*;q=0.5"
            }
        },
        {
            "thai",
            new LanguageDetails
            {
                Title = "THAI",
                AcceptHeader = "th,en;q=0.7,*;q=0.5"
            }
        },
        {
            "greek",
            new LanguageDetails
            {
                Title = "GREEK",
                AcceptHeader = "el,en;q=0.7,*;q=0.5"
            }
        },
        {
            "polish",
            new LanguageDetails
            {
                Title = "POLISH",
                AcceptHeader = "pl,en;q=0.7,*;q=0.5"
            }
        },
        {
            "ukrainian",
            new LanguageDetails
            {
                Title = "UKRAINIAN",
                AcceptHeader = "uk,en;q=0.7,*;q=0.5"
            }
        },
        {
            "malay",
            new LanguageDetails
            {
                Title = "MALAY",
                AcceptHeader = "ms,en;q=0.7,*;q=0.5"
            }
        },
        {
            "spanish_mexican",
            new LanguageDetails
            {
                Title = "SPANISH_MEXICAN",
                AcceptHeader = "es-MX,en;q=0.7,*;q=0.5"
            }
        },
        {
            "filipino",
            new LanguageDetails
            {
                Title = "FILIPINO",
                AcceptHeader = "fil,en;q=0.7,*;q=0.5"
            }
        }
    };

    /// <summary>
    /// For an unknown name it logs an error and returns a detail whose Title is the raw name and
    /// whose AcceptHeader is null, rather than throwing.
    /// </summary>
    public LanguageDetails GetLanguageDetail(string language)
    {
        LanguageDetails details;
        if (!m_languageDetails.TryGetValue(language, out details))
        {
            Debug.LogError("Can't find language detail: " + language);
            return new LanguageDetails {
                Title = language
            };
        }

        return details;
    }

    /// <summary>
    /// Raised after the current language changes and after any set is added, so listeners can
    /// refresh their displayed text.
    /// </summary>
    public static event Action OnLanguageChangedEvent;

    /// <summary>
    /// Perform initialisation tasks
    /// </summary>
    void Awake()
    {
        // Build our common localization set as this is statically included. Others will be dynamically loaded.
        LocalizationDynamicManifest MultiLoc = Resources.Load<LocalizationDynamicManifest>("BaseLocalization");
        // Uses the synchronous Load on this set, so translations exist before any coroutine has
        // run.
        m_baseLocSet = new LocalizationSet(MultiLoc);

        // A saved choice wins over the device locale. TryGetValue writes into the field, and the
        // ternary keeps that value only when the key was found.
        m_currentLanguage = MelriLor.Core.Storage.KeyValueStorage.TryGetValue<string>("language", out m_currentLanguage) ? m_currentLanguage : GetSystemLocale();

        // If the first language fails, English is tried once, and its result is not checked.
        if (!m_baseLocSet.Load(m_currentLanguage))
        {
            // if the specified locale fails, go to English
            m_currentLanguage = "english";
            m_baseLocSet.Load(m_currentLanguage);
        }

        // This is the only set until InitialiseAsync or AddLocalizationSet adds more.
        m_localizationSets.Add(m_baseLocSet);

        // The service may not exist this early, so the header is pushed only when it does.
        if (OnlineServiceManager.Exists)
        {
            var languageDetail = GetLanguageDetail(m_currentLanguage);
            OnlineServiceManager.Instance.FenbeLioServer.SetLanguageAcceptHeader(languageDetail.AcceptHeader);
        }
    }

    /// <summary>
    /// Persists the language that is already loaded and updates the server header; it loads nothing
    /// itself, so a call to Load should come first.
    /// </summary>
    public void SaveLanguageSetting()
    {
        MelriLor.Core.Storage.KeyValueStorage.SetValue("language", m_currentLanguage);

        var languageDetail = GetLanguageDetail(m_currentLanguage);
        OnlineServiceManager.Instance.FenbeLioServer.SetLanguageAcceptHeader(
            languageDetail.AcceptHeader);
    }

    /// <summary>
    /// After the key is removed, InitialiseAsync picks the device locale again, so IsSystemDefault
    /// becomes true.
    /// </summary>
    public void ResetLanguageSetting()
    {
        MelriLor.Core.Storage.KeyValueStorage.Remove("language");

        StartCoroutine(InitialiseAsync());
    }

    /// <summary>
    /// Rebuilds the set list from scratch and reloads it. The game manifest set goes in before the
    /// base set and is not sorted here, so in Translate the game strings are found before the base
    /// ones.
    /// </summary>
    public IEnumerator InitialiseAsync()
    {
        m_localizationSets.Clear();

        // reinitialise the common set for the backup, standard for the game.
        var defaultLocSet = new LocalizationSet(GameManifest.Instance.Localization);
        m_localizationSets.Add(defaultLocSet);

        // make sure we are carrying over the base localization
        m_localizationSets.Add(m_baseLocSet);

        // Same precedence as Awake: the saved key first, then the device locale.
        string selectedLanguage = null;
        if (!KeyValueStorage.TryGetValue("language", out selectedLanguage))
        {
            selectedLanguage = GetSystemLocale();
        }

        // Without this, Load would see the same language as before, skip loading the freshly
        // created game set and report success.
        m_currentLanguage = null; // reset current language to make sure we come out of the languages enum.

        var result = new LocLoadResult();
        yield return Load(selectedLanguage, result);
        // Fails only when no set at all could load the language; in that case English is tried.
        if (!result.Successful)
        {
            // if the specified locale fails, go to English
            selectedLanguage = "english";

            yield return Load(selectedLanguage, result);
        }

        // Uses m_currentLanguage rather than selectedLanguage, because Load sets it only on
        // success.
        var languageDetail = GetLanguageDetail(m_currentLanguage);
        OnlineServiceManager.Instance.FenbeLioServer.SetLanguageAcceptHeader(
            languageDetail.AcceptHeader);
    }

    // add the localisation set, loading it in the background
    public bool AddLocalizationSetAsync(LocalizationDynamicManifest manifest)
    {
        // Duplicates are found by comparing manifest references, so the same asset cannot be
        // registered twice; the method then returns false and changes nothing.
        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_localizationSets[i].Manifest == manifest)
            {
                MelriLor.Core.Log.Error("Unable to add '{0}' localization set. Duplication found!", manifest.name);
                return false;
            }
        }

        // add set to list
        var locSet = new LocalizationSet(manifest);
        m_localizationSets.Add(locSet);

        var successfulState = new LocLoadResult();
        // The load is started but not awaited. Sorting and OnLanguageChangedEvent run straight
        // away, so listeners may refresh before this set's strings are in.
        StartCoroutine(locSet.Load(m_currentLanguage, successfulState));

        // resort
        m_localizationSets.Sort(delegate(LocalizationSet x, LocalizationSet y)
            {
                // Reverse comparison puts the higher SortingOrder first. With orders 1 and 5, the
                // order-5 set comes first in the list and wins in Translate. List.Sort is not
                // stable, so sets with equal orders have no fixed relative position.
                if (x.SortingOrder < y.SortingOrder)
                {
                    return 1;
                }
                else if (x.SortingOrder > y.SortingOrder)
                {
                    return -1;
                }

                return 0;
            }
        );

        if (OnLanguageChangedEvent != null) 
        {
            OnLanguageChangedEvent();                
        }

        // True means the set was registered, not that its strings loaded.
        return true;
    }

    // add a localization set to our registry and load it.
    public IEnumerator AddLocalizationSet(LocalizationDynamicManifest manifest)
    {
        // Coroutine form of AddLocalizationSetAsync: it waits for the set to finish loading before
        // sorting and raising the event.
        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_localizationSets[i].Manifest == manifest)
            {
                MelriLor.Core.Log.Error("Unable to add '{0}' localization set. Duplication found!", manifest.name);
                yield break;
            }
        }

        // add set to list
        var locSet = new LocalizationSet(manifest);
        m_localizationSets.Add(locSet);

        var successfulState = new LocLoadResult();
        // Loads using whatever language is current, so a new set matches the sets already present.
        yield return locSet.Load(m_currentLanguage, successfulState);

        // resort
        m_localizationSets.Sort(delegate(LocalizationSet x, LocalizationSet y)
            {
                if (x.SortingOrder < y.SortingOrder)
                {
                    return 1;
                }
                else if (x.SortingOrder > y.SortingOrder)
                {
                    return -1;
                }

                return 0;
            }
        );

        if (OnLanguageChangedEvent != null) 
        {
            OnLanguageChangedEvent();                
        }
    }

    /// <summary>
    /// A null manifest is ignored. Only the first matching entry is removed, no event is raised,
    /// and the cached SupportedLanguages is left as it is.
    /// </summary>
    public void RemoveLocalizationSet(LocalizationDynamicManifest manifest)
    {
        if (manifest == null)
        {
            return;
        }
        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_localizationSets[i].Manifest == manifest)
            {
                m_localizationSets.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Loads localisation data for the specified language into every localization set.
    /// </summary>
    /// <param name="language">The language to use (as identified by the resource ends name).</param>
    /// <param name="successful">Receives whether any set loaded the language.</param>
    public IEnumerator Load(string language, LocLoadResult successful)
    {
        // Shortcut that reports success without touching any set. This is why InitialiseAsync
        // clears m_currentLanguage before calling this.
        if (m_currentLanguage == language)
        {
            successful.Successful = true;
            yield break;
        }

        int successCount = 0;

        var successfulState = new LocLoadResult();
        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            // One result object is shared across sets; it is read right after each set's load
            // completes to count that set.
            yield return m_localizationSets[i].Load(language, successfulState);

            if (successfulState.Successful)
            {
                ++successCount;
            }
        }

        // Partial success counts. If only one of three sets has the language, the switch still
        // happens and the other sets keep their previous tables.
        if (successCount == 0)   // none of the sets managed to successfully load.
        {
            successful.Successful = false;
            yield break;
        }

        // Updated only after all sets have been tried, so a failed switch leaves the previous
        // language in place.
        m_currentLanguage = language;

        if (OnLanguageChangedEvent != null) 
        {
            OnLanguageChangedEvent();                
        }

        successful.Successful = true;
    }

    /// <summary>
    /// Gets the system locale as a language name (e.g. "english"), defaulting to English if this is not supported.
    /// </summary>
    /// <returns>The system locale.</returns>
    private string GetSystemLocale()
    {
        var language = Parameters.Language;
        var locale = Parameters.Locale;

        // These checks use the language and region codes before Unity's SystemLanguage, because
        // that enum has no separate value for the variants below.
        if (language.StartsWith("ms", StringComparison.OrdinalIgnoreCase))
        {
            return "malay";
        }
        else if (language.Equals("es", StringComparison.OrdinalIgnoreCase))
        {
            // "es" with region MX or US gives Mexican Spanish; "es" with ES falls through to the
            // switch and gives "spanish".
            if (locale.Equals("MX", StringComparison.OrdinalIgnoreCase) || locale.Equals("US", StringComparison.OrdinalIgnoreCase))
            {
                return "spanish_mexican";
            }
        }
        else if (language.Equals("zh", StringComparison.OrdinalIgnoreCase))
        {
            // The Traditional Chinese regions are matched here. Any other zh region falls through,
            // and the switch usually maps it to simplified.
            if (locale.Equals("TW", StringComparison.OrdinalIgnoreCase) || locale.Equals("HK", StringComparison.OrdinalIgnoreCase) || locale.Equals("MO", StringComparison.OrdinalIgnoreCase))
            {
                return "chinese_traditional";
            }
        }
        else if (language.Equals("fil", StringComparison.OrdinalIgnoreCase))
        {
            return "filipino";
        }
        else if (language.StartsWith("id", StringComparison.OrdinalIgnoreCase) || language.StartsWith("in", StringComparison.OrdinalIgnoreCase))
        {
            // "in" is the older ISO 639 code for Indonesian, so both prefixes are matched.
            return "indonesian";
        }

        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                return "english";
            case SystemLanguage.French:
                return "french";
            case SystemLanguage.Italian:
                return "italian";
            case SystemLanguage.German:
                return "german";
            case SystemLanguage.Spanish:
                return "spanish";
            case SystemLanguage.Portuguese:
                return "portuguese";
            case SystemLanguage.Russian:
                return "russian";
            case SystemLanguage.ChineseSimplified:
            // The generic Chinese value is treated as Simplified.
            case SystemLanguage.Chinese:
                return "chinese_simplified";
            case SystemLanguage.ChineseTraditional:
                return "chinese_traditional";
            case SystemLanguage.Japanese:
                return "japanese";
            case SystemLanguage.Korean:
                return "korean";
            case SystemLanguage.Danish:
                return "danish";
            case SystemLanguage.Dutch:
                return "dutch";
            case SystemLanguage.Finnish:
                return "finnish";
            case SystemLanguage.Indonesian:
                return "indonesian";
            case SystemLanguage.Norwegian:
                return "norwegian";
            case SystemLanguage.Turkish:
                return "turkish";
            case SystemLanguage.Vietnamese:
                return "vietnamese";
            case SystemLanguage.Swedish:
                return "swedish";
            case SystemLanguage.Arabic:
                return "arabic";
            case SystemLanguage.Thai:
                return "thai";
            case SystemLanguage.Greek:
                return "greek";
            case SystemLanguage.Polish:
                return "polish";
            case SystemLanguage.Ukrainian:
                return "ukrainian";
            // Any language without an entry, including ones that are in m_languageDetails but
            // absent here, ends up as English.
            default:
                return "english";
        }
    }

    /// <summary>
    /// Translate the specified identifier into the current language.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <remarks>This is a multi-stage look up through each localization set in turn.</remarks>
    public string Translate(string id)
    {
		// An empty or null id gives just "#", so the text is visibly marked instead of being
		// blank.
		if(string.IsNullOrEmpty(id))
		{
			return LocalizationUtils.SharedStringBuilder
				.Append('#')
				.Append(id)
				.ToString();
		}

        string result = null;

        // Sets are scanned in list order and the first one that knows the id wins, so the higher
        // SortingOrder takes precedence.
        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            if (m_localizationSets[i].TryTranslate(id, out result))
            {
                return result;
            }
        }

		// A missing id comes back as "#" plus the id, such as "#SHOP_TITLE", so untranslated keys
		// stand out on screen.
		return LocalizationUtils.SharedStringBuilder
			.Append('#')
			.Append(id)
			.ToString();
    }

    /// <summary>
    /// Translate the specified identifier into the current language.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <remarks>This is a multi-stage look up through each localization set in turn.</remarks>
    public string TranslateWithParameter(string id, params object[] parameters)
    {
		// Same fallbacks as Translate. The parameters are handed to each set, which formats the
		// text.
		if(string.IsNullOrEmpty(id))
		{
			return LocalizationUtils.SharedStringBuilder
				.Append('#')
				.Append(id)
				.ToString();
		}

        string result = null;

        int count = m_localizationSets.Count;
        for (int i = 0; i < count; ++i)
        {
            // The first set holding the id formats and returns it; later sets are not consulted.
            if (m_localizationSets[i].TryTranslateWithParameter(id, out result, parameters))
            {
                return result;
            }
		}

		return LocalizationUtils.SharedStringBuilder
			.Append('#')
			.Append(id)
			.ToString();
	}

	/// <summary>
	/// Translate the specified identifier into the current language.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <remarks>This is a multi-stage look up through each localization set in turn.</remarks>
	public bool TryTranslate(string id, out string result)
	{
		// Unlike Translate, these Try forms produce no "#" marker; callers get false and a null
		// result for an empty or missing id.
		if(string.IsNullOrEmpty(id))
		{
			result = null;
			return false;
		}

		int count = m_localizationSets.Count;
		for (int i = 0; i < count; ++i)
		{
			// Stops at the first set holding the id, following the same precedence as Translate.
			if (m_localizationSets[i].TryTranslate(id, out result))
			{
				return true;
			}
		}

		result = null;
		return false;
	}

	/// <summary>
	/// Translate the specified identifier into the current language.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <remarks>This is a multi-stage look up through each localization set in turn.</remarks>
	public bool TryTranslateWithParameter(string id, out string result, params object[] parameters)
	{
		if(string.IsNullOrEmpty(id))
		{
			result = null;
			return false;
		}

		int count = m_localizationSets.Count;
		for (int i = 0; i < count; ++i)
		{
			if (m_localizationSets[i].TryTranslateWithParameter(id, out result, parameters))
			{
				return true;
			}
		}

		result = null;
		return false;
	}
}
