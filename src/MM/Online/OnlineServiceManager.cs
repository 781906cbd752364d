/*
 * Runs the game's online layer as one persistent Unity component. Awake claims the static instance
 * and builds an MMRequestManager from the connection config, using two HMAC-SHA1 hashers made from
 * the configured secrets. It then starts a coroutine that waits for the FenbeLio backend and its
 * remote config, then registers the game services in a fixed order and sets Ready. Update feeds
 * the inspector's log level and timeout to the request manager every frame, then advances its
 * requests. Static helpers save and load the signed-in user, and RemoteClientConfig reads typed
 * values from the loaded "ClientConfig" resource.
 */
namespace MM.Online
{
    using static MM.Online.Services;
    using MelriLor.Core;
    using MelriLor.Core.Storage;
    using MelriLor.FenbeLio;
    using MelriLor.FenbeLio.AppIntegration;
    using MelriLor.FenbeLio.Services;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    
    [RequireComponent(typeof(RequestErrorHandler))]
    public class OnlineServiceManager : MonoBehaviour
    {
        /// <summary>
        /// Player-settings key set to true by OnDeviceRegisteredForPushNotifications.
        /// </summary>
        private const string c_hasRegisteredForPushKey = "mm:push:registered";

        [SerializeField]
        private FenbeLioManager m_fenbelioManager;

        [SerializeField]
        private RequestErrorHandler m_requestErrorHandler;

        [TooltipAttribute("Only for local play - overridden in builds")]
        [SerializeField]
        private MMConnectionConfig m_monsterMastersConnConfig;

        [SerializeField]
        private float m_requestTimeout = 40f;

        [SerializeField]
        private UnityEngine.NetworkLogLevel m_logLevel;

        private List<MMService> m_services = new List<MMService>();

        private MMRequestManager m_requestManager;

        /// <summary>
        /// GetHasher XORs this array with the configured P secret before hashing.
        /// </summary>
        private static readonly byte[] c_postControlBytes = new byte[16];

        /// <summary>
        /// GetHasher XORs this array with the configured G secret before hashing.
        /// </summary>
        private static readonly byte[] c_getControlBytes = new byte[16];

        /// <summary>
        /// Set only by the Instance getter when it has to find the component in the scene.
        /// </summary>
        protected static GameObject s_gameObject;

        /// <summary>
        /// Set in Awake by the first instance to wake, or lazily by the Instance getter.
        /// </summary>
        private static OnlineServiceManager s_instance;

        /// <summary>
        /// Kept so that CreateWebRequestManager can apply a header that was chosen before the
        /// request manager was rebuilt.
        /// </summary>
        private string m_languageAcceptHeader;

        /// <summary>
        /// Stays null until AddServices has waited for the server config, so it is null before
        /// Ready becomes true.
        /// </summary>
        private RemoteConfigResource m_clientConfig;

        public static OnlineServiceManager Instance
        {
            get
            {
                // Search the scene only when nothing is cached; with no component present the
                // getter returns null.
                if (s_instance != null)
                {
                    return s_instance;
                }
                else if (FindObjectOfType<OnlineServiceManager>() == null)
                {
                    return null;
                }
                else
                {
                    // The lookup result is cached only while s_gameObject is still unset.
                    if (s_gameObject == null)
                    {
                        s_instance = FindObjectOfType<OnlineServiceManager>();
                        if (s_instance != null)
                        {
                            s_gameObject = s_instance.gameObject;
                        }
                    }

                    return s_instance;
                }
            }
        }

        /// <summary>
        /// Reads only the cached instance and never searches the scene, so it can be false while
        /// the Instance getter would still find a component.
        /// </summary>
        public static bool Exists
        {
            get
            {
                return s_instance != null;
            }
        }

        public FenbeLioManager FenbeLioServer { get { return this.m_fenbelioManager; } }

        public MMRequestManager MMRequestManager { get { return this.m_requestManager; } }

        public RequestErrorHandler ErrorHandler { get { return this.m_requestErrorHandler; } }

        public bool Ready { get; private set; }

        public RemoteConfigResource ClientConfig
        {
            get
            {
                return this.m_clientConfig;
            }
        }

        public bool DeviceRegisteredForPushNotifications
        {
            get
            {
                return true;
            }
        }

        private void Awake()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }

            // Keeps the manager, its request manager and its services alive across scene loads.
            DontDestroyOnLoad(this.transform.gameObject);

            // The request manager must exist before AddServices runs, because AddService passes it
            // to each service's Start.
            this.CreateWebRequestManager();

            this.StartCoroutine(this.AddServices());
        }

        private IEnumerator AddServices()
        {
            // First wait until the backend is ready, because the remote config service is fetched
            // from it.
            yield return new WaitUntil(delegate ()
            {
                return this.m_fenbelioManager.IsReady;
            });

            RemoteConfigService remoteConfigService = this.m_fenbelioManager.GetService<RemoteConfigService>();
            // The client config must come from the server, not from a local default, before any
            // service starts.
            yield return new WaitUntil(delegate ()
            {
                return remoteConfigService.ConfigLoadedFromServer;
            });

            this.m_clientConfig = remoteConfigService.GetResource("ClientConfig");

            // Services start in this order, and GetService returns the first registered match, so
            // order matters for lookups by base type.
            this.AddService(new TimeService());
            this.AddService(new PlayerService());
            this.AddService(new AllianceService());
            this.AddService(new AllianceMetaService());
            this.AddService(new BattleService());
            this.AddService(new EventService());
            this.AddService(new MapEventService());
            this.AddService(new InboxService());
            this.AddService(new TrainingService());
            this.AddService(new GachaService());
            this.AddService(new WalletService());
            this.AddService(new ArtefactsService());
            this.AddService(new MapService());
            this.AddService(new StoreService());
            this.AddService(new PayloadService());
            this.AddService(new BlackMarketService());

            // Set only after every service has been added and started.
            this.Ready = true;
        }

        private void OnDeviceRegisteredForPushNotifications(string pushString)
        {
            PlayerSettingsStorage.SetBool(c_hasRegisteredForPushKey, true);
        }

        private void CreateWebRequestManager()
        {
            // A config provided by ConfigManager takes precedence; the serialized one is used only
            // when that lookup returns null.
            MMConnectionConfig config = ConfigManager.Instance.GetConfig<MMConnectionConfig>();
            if (config == null)
            {
                config = this.m_monsterMastersConnConfig;
            }

            // The P and G secrets each get their own hasher, built from different control arrays.
            this.m_requestManager = new MMRequestManager(config, this.GetHasher(config.PSecretBytes.Bytes, c_postControlBytes), this.GetHasher(config.GSecretBytes.Bytes, c_getControlBytes), this.m_requestErrorHandler);
            // Reapplies a header stored earlier; an empty header is not sent.
            if (!string.IsNullOrEmpty(this.m_languageAcceptHeader))
            {
                this.m_requestManager.SetLanguageAcceptHeader(this.m_languageAcceptHeader);
            }
        }

        private void Update()
        {
            if (this.m_requestManager != null)
            {
                // Inspector values are copied every frame, so changes to them take effect on the
                // next Update.
                this.m_requestManager.LogLevel = this.m_logLevel;
                this.m_requestManager.RequestTimeout = this.m_requestTimeout;
                this.m_requestManager.UpdateRequests();
            }
        }

        public void SetLanguageAcceptHeader(string content)
        {
            // Stored first so a later CreateWebRequestManager can reapply it; m_requestManager
            // must already exist.
            this.m_languageAcceptHeader = content;
            this.m_requestManager.SetLanguageAcceptHeader(content);
        }

        /// <summary>
        /// Sets the language to use for requests, will be converted to a string
        /// </summary>
        public void SetLanguageAcceptHeader(SystemLanguage language)
        {
            this.SetLanguageAcceptHeader(SystemLanguageHeaderMappings.GetHeaderStringFromSystemLanguage(language));
        }

        public static void DeleteStoredUser()
        {
            // Removes only the local entry and saves at once; the cloud save is left untouched.
            KeyValueStorage.Remove("FenbeLioUser");

            KeyValueStorage.TempForceSave();
        }

        public static Dictionary<string, object> UserToDictionary(User user)
        {
            Dictionary<string, object> userDict = new Dictionary<string, object>();

            // Primary auth fields go under plain keys, which LoadFenbeLioUserFromDisk reads back.
            userDict["type"] = user.PrimaryAuthService.Type;
            userDict["token"] = user.PrimaryAuthService.Token;
            userDict["id"] = user.PrimaryAuthService.ID;

            // Only the first auth service of type "guid" is stored; if the primary service is also
            // guid, both key sets hold the same values.
            UserAuthService guidAuth = user.AllAuthServices.Find((auth) =>
            {
                return auth.Type == "guid";
            });

            if (guidAuth != null)
            {
                userDict["guid:type"] = guidAuth.Type;
                userDict["guid:token"] = guidAuth.Token;
                userDict["guid:id"] = guidAuth.ID;
            }

            return userDict;
        }

        public static void SaveFenbeLioUserToDisk(User user, bool forceWrite = false)
        {
            var store = new Dictionary<string, MelriLor.Core.Storage.Value>();
            Dictionary<string, object> userDict = OnlineServiceManager.UserToDictionary(user);
            foreach (KeyValuePair<string, object> pair in userDict)
            {
                // Every value is stored as its ToString text, so loading reads them back as
                // strings.
                store[pair.Key] = pair.Value.ToString();
            }

            KeyValueStorage.SetDictionary<MelriLor.Core.Storage.Value>("FenbeLioUser", store);
            KeyValueStorage.TempForceSave();

            // Added after the local store was copied, so "pcubedid" reaches only the cloud JSON
            // and never the local entry.
            userDict["pcubedid"] = user.FenbeLioID;

            string json = MiniJSON.Json.Serialize(userDict);
            // The cloud profile is keyed by the user's FenbeLioID.
            var profile = new CloudSaveManager.Profile(json, user.FenbeLioID);

            //cloud save
            Singleton<PlatformServices>.Instance.CloudSaveManager.Save(profile, forceWrite);
        }

        /// <summary>
        /// Returns null when no "FenbeLioUser" entry exists. The guid auth service is restored only
        /// if all three of its keys are present.
        /// </summary>
        public static User LoadFenbeLioUserFromDisk()
        {
            MelriLor.Core.Storage.DictionaryValue userInfo;
            User user = null;
            if (KeyValueStorage.TryGetKeyValue<MelriLor.Core.Storage.DictionaryValue>("FenbeLioUser", out userInfo))
            {
                // The User constructor takes type, id and token in that order.
                user = new User((string)userInfo["type"], (string)userInfo["id"], (string)userInfo["token"]);

                string guidType;
                string guidToken;
                string guidID;
                if (userInfo.TryGetValue<string>("guid:type", out guidType) &&
                    userInfo.TryGetValue<string>("guid:token", out guidToken) &&
                    userInfo.TryGetValue<string>("guid:id", out guidID))
                {
                    user.AllAuthServices.Add(new UserAuthService()
                    {
                        Type = guidType,
                        Token = guidToken,
                        ID = guidID
                    });
                }
            }

            return user;
        }

        /// <summary>
        /// Retrieve a service by type
        /// </summary>
        /// <typeparam name="T">The service type</typeparam>
        /// <returns>The service if found or null</returns>
        public T GetService<T>() where T : MMService
        {
            for (int i = 0; i < this.m_services.Count; ++i)
            {
                // The "as" cast matches subclasses too, so asking for a base type returns the
                // earliest registered service derived from it.
                T service = this.m_services[i] as T;

                if (service != null)
                {
                    return service;
                }
            }

            return null;
        }

        public void AddService<T>(T service) where T : MMService
        {
            // Duplicates are not checked; a second service of the same type is started but
            // GetService still returns the first.
            this.m_services.Add(service);
            service.Start(this.MMRequestManager, this);
        }

        /// <summary>
        /// Builds an HMAC-SHA1 whose key is the lowercase hex text of the mixed secret, not the raw
        /// bytes.
        /// </summary>
        private System.Security.Cryptography.HashAlgorithm GetHasher(byte[] byteArray, byte[] controlBytes)
        {
            byte[] finalBytes = new byte[byteArray.Length];
            // Only positions present in both arrays are XORed; any later secret positions keep the
            // zero that the new array starts with.
            for (int i = 0; i < byteArray.Length && i < controlBytes.Length; ++i)
            {
                finalBytes[i] = (byte)(byteArray[i] ^ controlBytes[i]);
            }

            string secretKey = string.Empty;

            for (int i = 0; i < finalBytes.Length; ++i)
            {
                // Each byte becomes two lowercase hex digits; for example, 10 becomes "0a" and 255
                // becomes "ff".
                secretKey += string.Format("{0}", finalBytes[i].ToString("x2"));
            }

            // Encoding.Default is used to turn the hex string into key bytes.
            return new System.Security.Cryptography.HMACSHA1(System.Text.Encoding.Default.GetBytes(secretKey));
        }
    }
}

public static class RemoteClientConfig
{
    public static int GetInt(string key, int defaultValue)
    {
        // A missing key comes back as an empty string, so it returns defaultValue.
        string stringValue = RemoteClientConfig.GetValue(key);

        if (string.IsNullOrEmpty(stringValue))
        {
            return defaultValue;
        }
        else
        {
            // int.Parse uses the current culture and throws on text that is not an integer.
            return int.Parse(stringValue);
        }
    }

    public static float GetFloat(string key, float defaultValue)
    {
        string stringValue = RemoteClientConfig.GetValue(key);

        if (string.IsNullOrEmpty(stringValue))
        {
            return defaultValue;
        }
        else
        {
            // This is parsed with the invariant culture, so the decimal separator is always a dot
            // whatever the device locale.
            return float.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static string GetString(string key, string defaultValue)
    {
        string stringValue = RemoteClientConfig.GetValue(key);

        if (string.IsNullOrEmpty(stringValue))
        {
            return defaultValue;
        }
        else
        {
            // The value is already a string, so Convert.ToString returns it unchanged.
            return System.Convert.ToString(stringValue);
        }
    }

    private static string GetValue(string key)
    {
        // Requires OnlineServiceManager.Instance and its ClientConfig to be set, which means after
        // AddServices has loaded the remote config.
        return MM.Online.OnlineServiceManager.Instance.ClientConfig.GetResourceValue(key, string.Empty);
    }
}
