using UnityEngine;
using MiniJSON;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using MM.Online;

public class CloudSaveManager : MonoBehaviour
{
    public enum State
    {
        WaitingForAuth,
        Ready,
        Cleanup,
    }

    public State CurrentState { get; protected set; }

    public class Profile
    {
        public Profile(long fenbelioID)
        {
            FenbeLioID = fenbelioID;
        }

        public Profile(string profile, long? fenbelioID)
        {
            SerialisedProfile = profile;
            DeserialisedProfile = Json.Deserialize(profile) as Dictionary<string, object>;
            if (!fenbelioID.HasValue)
            {
                if (DeserialisedProfile != null && DeserialisedProfile.ContainsKey("pcubedid"))
                {
                    FenbeLioID = Convert.ToInt64(DeserialisedProfile["pcubedid"]);
                }
            }
            else
            {
                FenbeLioID = fenbelioID.Value;
            }
        }

        public string SerialisedProfile { get; private set; }
        public Dictionary<string, object> DeserialisedProfile { get; private set; }
        public long FenbeLioID { get; private set; }
        public long MasterLevel { get; private set; }
        public int NumMonstersOwned { get; private set; }
        public long PremiumCurrency { get; private set; }
        public DateTime LastActive { get; private set; }

        public object AdditionalData { private get; set; }
        public T GetAdditionalData<T>() where T : class { return this.AdditionalData as T; }


        public void SetData(IDictionary<string, object> account)
        {
            long masterLevel = 0L;
            if (Helpers.TryGetNumericValue(account, "master_level", 0L, out masterLevel))
            {
                MasterLevel = masterLevel;
            }

            int numMonsters = 0;
            if (Helpers.TryGetNumericValue(account, "monster_count", 0, out numMonsters))
            {
                NumMonstersOwned = numMonsters;
            }

            Dictionary<string, object> storage;
            if (TypedDictionaryHelper.TryGetReferenceValue(account, "wallet", out storage))
            {
                int storageValue = 0;
                if (Helpers.TryGetNumericValue(storage, "p", 0, out storageValue))
                {
                    PremiumCurrency = storageValue;
                }
            }

            long lastActive = 0L;
            if (Helpers.TryGetNumericValue(account, "last_active", 0L, out lastActive))
            {
                LastActive = Helpers.EpochTimeToUTCTime(lastActive);
            }
        }

        public bool IsNewProfile { get { return MasterLevel == 1 && NumMonstersOwned == 1 && PremiumCurrency == 0; } }

        public override string ToString()
        {
            return string.Format("CloudSaveManager.Profile FenbeLio ID: {0}|Serialised Profile: {1}", FenbeLioID, SerialisedProfile);
        }

        public override bool Equals(object obj)
        {
            return obj as Profile == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Profile a, Profile b)
        {
            if (a is object && b is object)
            {
                return a.FenbeLioID == b.FenbeLioID;
            }
            else if (a is null && b is null)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(Profile a, Profile b)
        {
            return !(a == b);
        }
    }

    public Profile LocalProfile { get; protected set; }
    public Profile ServerProfile { get; protected set; }
    public bool HasConflict => LocalProfile is object && ServerProfile is object;
    public bool ShouldShowConflictPopup => HasConflict && !m_popupActive;

    private bool m_popupActive = false;

    public Action<Profile> OnCloudConflictResolved;

    protected virtual bool IsFacebookConnected { get { return false; } }

    public virtual void Initialise(PlatformServices platformServices)
    {
        CurrentState = State.WaitingForAuth;
        LocalProfile = null;
        ServerProfile = null;
    }

    public virtual IEnumerator Load()
    {
        yield return null;
    }

    public virtual void Save(Profile profile, bool forceWrite = false)
    {
    }

    protected void OnServiceReady(bool success)
    {
        if (success)
        {
            CurrentState = State.Ready;
        }
    }

    public IEnumerator ShowConflictPopup()
    {
        Log("CloudSaveManager.ShowConflictPopupCoroutine IsFacebookConnected: " + IsFacebookConnected);
        if (IsFacebookConnected)
            yield break;

        yield return new WaitUntil(() => m_popupActive == false);
        m_popupActive = true;

        yield return new WaitUntil(() => SceneSingleton<CloudConflictResolutionPopup>.Instance != null);

        Log("CloudSaveManager.ShowConflictPopupCoroutine launching popup");
        CloudConflictResolutionPopup popup = SceneSingleton<CloudConflictResolutionPopup>.Instance;

        yield return popup.ShowModal(LocalProfile, ServerProfile);

        Log("CloudSaveManager.ShowConflictPopupCoroutine chose profile");

        OnCloudProfileChosen(popup);

        if (popup.ChoseServerProfile)
        {
            ReLogin(popup.ChosenProfile);
        }
        else
        {
            SaveCurrentFenbeLioUserToDisk(true);
        }

        LocalProfile = null;
        ServerProfile = null;
        m_popupActive = false;
    }

    protected void ReLogin(Profile profile)
    {
        User user = ParseDeserialisedProfile(profile.DeserialisedProfile);
        if (user != null)
        {
            OnlineServiceManager.SaveFenbeLioUserToDisk(user, true);
            OnCloudConflictResolved?.Invoke(profile);
            WindowFlow.Instance.Reset();
        }
    }

    protected void SaveCurrentFenbeLioUserToDisk(bool forceWrite)
    {
        FenbeLioManager server = OnlineServiceManager.Instance.FenbeLioServer;

        if (server != null)
        {
            UserService userService = server.GetService<UserService>();
            if (userService != null && userService.CurrentUser != null && userService.CurrentUser.IsAuthenticated)
            {
                OnlineServiceManager.SaveFenbeLioUserToDisk(userService.CurrentUser, forceWrite);
            }
        }
    }

    private User ParseDeserialisedProfile(Dictionary<string, object> storage)
    {
        User user = null;
        string type;
        string id;
        string token;

        if(Helpers.TryGetTypedValue(storage, "type", out type) &&
           Helpers.TryGetTypedValue(storage, "id", out id) &&
           Helpers.TryGetTypedValue(storage, "token", out token))
        {
            user = new User(type, id, token);
            string guidType;
            string guidToken;
            string guidId;
            if (Helpers.TryGetTypedValue(storage, "guid:type", out guidType) &&
                Helpers.TryGetTypedValue(storage, "guid:token", out guidToken) &&
                Helpers.TryGetTypedValue(storage, "guid:id", out guidId))
            {
                user.AllAuthServices.Add(new UserAuthService
                {
                    Type = guidType,
                    Token = guidToken,
                    ID = guidId
                });
            }
        }

        return user;
    }

    protected virtual void OnCloudProfileChosen(CloudConflictResolutionPopup popup)
    {
    }

    public virtual void ShowUI()
    {
    }

    public static void Log(string s)
    {
#if TEST_STUFF || DEBUG
        P31DebugTimed.OutputColouredClassMethodMessage(P31DebugColour.HotPink, "CloudSaveManager", "Log", s);
#endif
    }

    protected IEnumerator FetchProfiles(Profile serverProfile, Action<Profile> onProfileAssigned = null, Action<bool> onRequestSent = null, Action onFetchFailed = null)
    {
        if (serverProfile == null)
            yield break;

        // Ensure we have a local FenbeLio ID
        // We should always, however, given that we're after the initial login
        // stage
        yield return new WaitUntil(() => OnlineServiceManager.Instance != null);
        yield return new WaitUntil(() => OnlineServiceManager.Instance.FenbeLioServer != null);

        FenbeLioManager server = OnlineServiceManager.Instance.FenbeLioServer;
        UserService userService = server.GetService<UserService>();
        yield return new WaitUntil(() => userService.CurrentUser != null && userService.CurrentUser.IsAuthenticated);

        User localUser = userService.CurrentUser;
        bool requestSent = false;
        if (localUser.FenbeLioID != serverProfile.FenbeLioID)
        {
            Log("Fetching profiles for user " + localUser.FenbeLioID + " and server " + serverProfile.FenbeLioID);
            List<long> uids = new List<long> { localUser.FenbeLioID, serverProfile.FenbeLioID };
            OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>().GetUserMetaData(uids, (info) =>
            {
                List<object> accountResults = null;
                if (info == null || !TypedDictionaryHelper.TryGetReferenceValue(info, "accounts", out accountResults))
                {
                    onFetchFailed?.Invoke();
                    return;
                }

                for (int i = 0; i < accountResults.Count; i++)
                {
                    IDictionary<string, object> accountResult = accountResults[i] as IDictionary<string, object>;
                    long fenbelioID = 0L;
                    if (Helpers.TryGetNumericValue(accountResult, "fenbelio_id", 0L, out fenbelioID))
                    {
                        if (fenbelioID == localUser.FenbeLioID)
                        {
                            Log("Found local profile: " + fenbelioID);
                            LocalProfile = new Profile(localUser.FenbeLioID);
                            LocalProfile.SetData(accountResult);
                            onProfileAssigned?.Invoke(LocalProfile);
                        }
                        else if (fenbelioID == serverProfile.FenbeLioID)
                        {
                            Log("Found server profile: " + fenbelioID);
                            ServerProfile = serverProfile;
                            ServerProfile.SetData(accountResult);
                            onProfileAssigned?.Invoke(ServerProfile);
                        }
                    }
                }
            });
            requestSent = true;
        }
        onRequestSent?.Invoke(requestSent);
    }
}
