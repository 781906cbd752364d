/*
 * Loads the game's top-level asset registry and keeps it in a static field. Load first reads the
 * build's local AssetBundleManifests to learn the embedded "Game" bundle hash and the dependant
 * bundle hashes. It then waits for the online services and asks the payload service whether the
 * server lists a "game" bundle with a different hash. The GameManifest asset is loaded from the
 * local file or from the server URL, retrying until an instance exists, after which the payload
 * bundles are set up and LoadManifests retains each sub-resource in a fixed order. Reset and the
 * two unload methods walk the same payload bundle list and read the instance directly, so they
 * need Load to have completed first.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Fabric;
using MelriLor.Core;
using Definitions;

namespace Definitions
{
    /// <summary>
    /// Asset holding a list of string table entries.
    /// </summary>
    public class StringTableData : ScriptableObject 
	{
		public List<StringTableEntry> Strings;
    }
}

[Serializable]
public class StringTableEntry
{
	public String Key;
	public String Value;
    public String Category;
	public StringTableEntry(String k, String v, String c)
	{
		Key = k;
		Value = v;
        Category = c;
	}

	/// <summary>
	/// Copies all three fields; strings are immutable, so the copy shares no mutable state with the
	/// source.
	/// </summary>
	public StringTableEntry(StringTableEntry entry)
    {
        Key = entry.Key;
        Value = entry.Value;
        Category = entry.Category;
    }
}

public class GameManifest : ScriptableObject
{
    /// <summary>
    /// Bundle name to bundle hash string, compared case-insensitively. It is filled from the
    /// dependant_payloads manifest and is published by Load only after the GameManifest asset has
    /// loaded.
    /// </summary>
    static Dictionary<string, string> s_embeddedBundleHashes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Hash of the embedded "Game" bundle. While it is empty, Load reads the local manifests. Reset
    /// does not clear it, so a later Load skips that step.
    /// </summary>
    static string s_embeddedGameHash = string.Empty;

    public PayloadsManifest Payloads;
    public MonstersManifest Monsters;
    public ArtefactsManifest Artefacts;
    public StoryManifest Story;
    public RewardsManifest Rewards;
    public BoardLayoutsManifest BoardLayouts;
    public BackgroundsManifest Backgrounds;
    public LocalizationManifest Localization;
    public GenericGraphicsManifest GenericGraphicsManifest;
	public TimelineOfferManifest TimelineOfferManifest;

    /// <summary>
    /// The ten private resources are exposed read-only through the properties below, and
    /// LoadManifests retains every one of them.
    /// </summary>
    [SerializeField]
    private MonsterMastersResource m_database;
    [SerializeField]
    private MapResource m_map;
    [SerializeField]
    private AchievementsResource m_achievements;
    [SerializeField]
    private OpponentResource m_opponent;
    [SerializeField]
    private PotionsResource m_potions;
    [SerializeField]
    private PricingResource m_pricing;
    [SerializeField]
    private MercenaryResource m_mercenaries;
    [SerializeField]
    private StoryResource m_storyDatabase;
    [SerializeField]
    private EventsDatabaseResource m_eventsResource;
    [SerializeField]
    private AllianceResource m_alliance;
    public ScriptableObjectResource SkillIconsResource;
    
    public MonsterMastersResource Database
    {
        get { return m_database; }
    }

    public MapResource Map
    {
        get { return m_map; }
    }

    public AchievementsResource Achievements
    {
        get { return m_achievements; }
    }

    public OpponentResource Opponent
    {
        get { return m_opponent; }
    }

    public PotionsResource Potions
    {
        get { return m_potions; }
    }

    public PricingResource Pricing
    {
        get { return m_pricing; }
    }

    public MercenaryResource Mercenaries
    {
        get { return m_mercenaries; }
    }

    public StoryResource StoryDatabase
    {
        get { return m_storyDatabase; }
    }

    public EventsDatabaseResource EventsDatabase
    {
        get { return m_eventsResource; }
    }

    public AllianceResource AllianceDatabase
    {
        get { return m_alliance; }
    }

    /// <summary>
    /// The as cast gives null when the resource's asset is not a SkillBehaviourIcons.
    /// </summary>
    public SkillBehaviourIcons SkillIcons
    {
        get { return SkillIconsResource.Asset as SkillBehaviourIcons; }
    }

    public MapCitiesManifest Cities;
    public MapCitiesManifest EventCities;

    /// <summary>
    /// Set only by Load and cleared by Reset, which lets a later Load fetch a fresh copy.
    /// </summary>
    private static GameManifest s_instance;

    public static GameManifest Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Returns null for a name not in the table; letter case of the name does not matter.
    /// </summary>
    public string GetHashFromEmbeddedAssetBundle(string bundleName)
    {
        string hash;
        if (s_embeddedBundleHashes.TryGetValue(bundleName, out hash))
        {
            return hash;
        }
        
        return null;
    }

    /// <summary>
    /// Calls UnloadAll on every bundle location, clears the prefetcher and drops the instance. The
    /// static hash data survives.
    /// </summary>
    public static void Reset()
    {
        foreach(var bundle in s_instance.Payloads.Bundles)
        {
          if(bundle.Location != null)
          {
              bundle.Location.UnloadAll();
          }
        }

        Singleton<ResourceObjectPrefetcher>.Instance.Reset();

        s_instance = null;
    }
    
    /// <summary>
    /// Uses UnloadBundle rather than UnloadAll and leaves s_instance set, so the manifest object
    /// stays reachable.
    /// </summary>
    public static void UnloadAllBundlesRetainingAssets()
    {
        foreach(var bundle in s_instance.Payloads.Bundles)
        {
            if(bundle.Location != null)
            {
                bundle.Location.UnloadBundle();
            }
        }
    }

    /// <summary>
    /// Only locations that report they are not in use get UnloadAll; the rest stay loaded.
    /// </summary>
    public static void UnloadUnusedBundles()
    {  
        foreach (var bundle in Instance.Payloads.Bundles)
        {
            if (bundle.Location != null && !bundle.Location.IsInUse)
            {
                bundle.Location.UnloadAll();
            }
        }
    }

    /// <summary>
    /// Each yield waits for one resource before the next status key is shown, so resources are
    /// retained strictly in this order. Rewards is loaded through Load rather than Retain.
    /// </summary>
    private IEnumerator LoadManifests()
    {
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_MONSTER_MANIFEST";
        yield return Database.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_MAP_MANIFEST";
        yield return Map.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_AI_MANIFEST";
        yield return Opponent.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_POTION_MANIFEST";
        yield return Potions.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_PRICING_MANIFEST";
        yield return Pricing.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_MERCENARY_MANIFEST";
        yield return Mercenaries.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_ACHIEVEMENT_MANIFEST";
        yield return Achievements.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_STORY_MANIFEST";
        yield return StoryDatabase.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_EVENT_MANIFEST";
        yield return EventsDatabase.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_ALLIANCE_MANIFEST";
        yield return AllianceDatabase.Retain();
        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "FETCHING_REWARDS_MANIFEST";
        yield return Rewards.Load();
    }

    /// <summary>
    /// Reads the build's dependant_payloads AssetBundleManifest and writes each listed bundle's
    /// hash into the given dictionary, overwriting existing keys. A request error or a missing
    /// manifest asset adds nothing.
    /// </summary>
    static IEnumerator LoadDependantBundleManifest(Dictionary<string, string> embeddedBundleHashes)
    {
        string manifestPath = Application.streamingAssetsPath + "/dependant_payloads";
        manifestPath = manifestPath.Contains("://") ? manifestPath : "file://" + manifestPath;
        using (WWW request = new WWW(manifestPath))
        {
            yield return request;
            if (string.IsNullOrEmpty(request.error))
            {
                AssetBundleRequest manifestRequest = request.assetBundle.LoadAssetAsync("AssetBundleManifest", typeof(AssetBundleManifest));
                yield return manifestRequest;
                if (manifestRequest.asset)
                {
                    AssetBundleManifest manifest = manifestRequest.asset as AssetBundleManifest;
                    if (manifest)
                    {
                        string[] embeddedBundles = manifest.GetAllAssetBundles();
                        for (int i = 0; i < embeddedBundles.Length; ++i)
                        {
                            // Hash128.ToString gives the hex text that is later compared with
                            // server hash strings.
                            embeddedBundleHashes[embeddedBundles[i]] = manifest.GetAssetBundleHash(embeddedBundles[i]).ToString();
                        }
                    }
                }
            }
        }
    }

    public static IEnumerator Load()
    {
		// Does nothing while an instance exists; a second load needs Reset first.
		if ( s_instance == null )
		{
			SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_GAME_MANIFEST";
            Dictionary<string, string> embeddedBundleHashes = s_embeddedBundleHashes ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(s_embeddedGameHash))
            {
                string manifestPath = Application.streamingAssetsPath + "/game_manifest";
                manifestPath = manifestPath.Contains("://") ? manifestPath : "file://" + manifestPath;
                using (WWW request = new WWW(manifestPath))
                {
                    yield return request;
                    if (string.IsNullOrEmpty(request.error))
                    {
                        AssetBundleRequest manifestRequest = request.assetBundle.LoadAssetAsync("AssetBundleManifest", typeof(AssetBundleManifest));
                        yield return manifestRequest;
                        if (manifestRequest.asset)
                        {
                            AssetBundleManifest manifest = manifestRequest.asset as AssetBundleManifest;
                            if (manifest)
                            {
                                // Kept as text so it can be compared directly with the hash string
                                // the server reports.
                                s_embeddedGameHash = manifest.GetAssetBundleHash("Game").ToString();
                            }
                        }
                        // Unload(true) frees the manifest bundle and its assets; only the copied
                        // hash string is still needed.
                        request.assetBundle.Unload(true);
                        // The dependant bundle hashes are read only when the game_manifest request
                        // succeeded.
                        yield return LoadDependantBundleManifest(embeddedBundleHashes);
                    }
                }
            }

            // Defaults are the local bundle and its embedded hash; the server can replace both
            // below.
            string hash = s_embeddedGameHash;
			string path = Application.streamingAssetsPath + "/game";

			// allow the server to specify a newer version

            string payloadsPlatform = "undefined";

            bool remoteManifest = false;
            var remoteHash = new Hash128();

            // The payload service is only fetched after the online service manager reports Ready.
            yield return new WaitUntil(() =>
            {
                return MM.Online.OnlineServiceManager.Instance.Ready;
            });

            var payloadService = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PayloadService>();

            var autoRetry = MM.Online.AutoRetryRequest.Create(() =>
            {
                return payloadService.GetPayloads();
            });

            yield return autoRetry.Execute(true, false, "QUIT", false, null, null);

            var getServerPayloads = autoRetry.Request;

            MM.Online.PayloadService.PayloadDefinition gamePd;
            // The server entry wins only when its hash differs. For example, with local hash A and
            // server hash B, the path becomes the server URL and the download is keyed by B for
            // caching. A matching or absent entry keeps the local file.
            if (getServerPayloads.Data.Payloads.TryGetValue("game", out gamePd))
            {
                if (gamePd.Hash != hash)
                {    
					hash = gamePd.Hash;
					path = gamePd.URL;

					remoteManifest = true;
                    remoteHash = Hash128.Parse(gamePd.Hash);
                }
            }
          
            payloadsPlatform = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PayloadService>().CurrentPlatformForPayloads;
            Log.Info("Game - Hash: {0} Version: {1}", hash, ProjectConfig.Instance.BuildNumber);


            // These headers are set on the request manager, and the ?? sends an empty header value
            // instead of null when the server gave no hash.
            MM.Online.OnlineServiceManager.Instance.MMRequestManager.SetHeader("mm-h",hash??string.Empty);
            MM.Online.OnlineServiceManager.Instance.MMRequestManager.SetHeader("mm-v",ProjectConfig.Instance.BuildVersion);
            MM.Online.OnlineServiceManager.Instance.MMRequestManager.SetHeader("mm-p",payloadsPlatform);
          
			// add the file prefix if we need to
			path = path.Contains("://") ? path : "file://" + path;
			MM.Log.DebugBlue("GameManifest: Load: " + path);
            BootLoader.LogBootAnalytics();

            // protect against early load failure.
			while ( s_instance == null )
			{
                using (WWW request = remoteManifest ? WWW.LoadFromCacheOrDownload(path, remoteHash) : new WWW(path))
				{
					yield return request;

					if ( string.IsNullOrEmpty(request.error ))
			        {
				        AssetBundleRequest gameRequest = request.assetBundle.LoadAssetAsync( "Game", typeof(GameManifest) );
                        Log.Debug("GameManifest: gameRequest == null: {0}", gameRequest == null);
                        yield return gameRequest;

				        // If the bundle holds no GameManifest named "Game", the cast leaves
				        // s_instance null and the loop tries again.
				        s_instance = gameRequest.asset as GameManifest;
                        s_embeddedBundleHashes = embeddedBundleHashes;
                        // Unload(false) releases the bundle data but keeps the loaded GameManifest
                        // object alive.
                        request.assetBundle.Unload(false);
                        Log.Debug("GameManifest: request.assetBundle.Unload");
                    }
					else
					{
						MM.Log.DebugRed("GameManifest: request.error: {0}",request.error);
					}
				}
			}

            // With no hashes read from the local manifests, the bundle sources are left as
            // serialized.
            if (s_embeddedBundleHashes.Count > 0)
            {
                s_instance.Payloads.RefreshBundleSources(getServerPayloads.Data.Payloads, s_embeddedBundleHashes);
            }

			// Initialise runs after any source refresh and before LoadManifests retains the
			// resources.
			s_instance.Payloads.Initialise();

			yield return s_instance.LoadManifests();
		}
	}
}
