/*
 * Keeps the player's profile in a Google Play Games saved-game slot and queues loads and saves so
 * that only one task runs at a time. A successful sign-in moves the manager to Ready and starts a
 * load. Save either queues a SaveTask or, before Ready, waits and then queues a load followed by
 * the save. Coroutines wait on the shared Loaded flag, which the open and read callbacks set.
 * Conflicts between copies owned by different users go to a popup, and its choice completes the
 * open. Quitting switches to Cleanup: no new task starts, and the quit listener is removed once
 * nothing is in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MelriLor.Core;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MM.Online;

public class CloudSaveManager_Android : CloudSaveManager
{
    #region CloudSaveManager
    public override void Initialise(PlatformServices platformServices)
    {
        Log("Initialise");
        base.Initialise(platformServices);

        // Loaded and Tasks are reset before any handler is attached, because the authentication
        // handler's Load coroutine relies on both.
        Loaded = false;
        Tasks = new List<Task>();

        // Only a successful sign-in enables saving. A failed one leaves the state unchanged, so
        // Load and LoadThenSave keep waiting until a later success or until quitting.
        platformServices.OnAuthenticated += (bool success) =>
        {
            Log("OnAuthenticated: " + success);
            if (success)
            {
                CurrentState = State.Ready;

                StartCoroutine(Load());
            }
        };

        platformServices.OnQuittingGame += OnQuittingGame;

        // Both run as coroutines because they must wait: one for rendered frames, the other for
        // the player state to exist.
        StartCoroutine(InitialiseScreenshot());
        StartCoroutine(InitialisePlayerLevelling());
    }

    private IEnumerator InitialiseScreenshot()
    {
        // ReadPixels reads the current frame, so the capture waits for the end of frame. It waits
        // twice so that the loading screen has been drawn.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        BootScreenBackground bootScreen = SceneSingleton<BootLoader>.Instance.LoadingScreen.GetComponent<BootScreenBackground>();

        if (bootScreen != null)
        {
            // The anchors are fractions of the screen, so they are scaled to pixels. For example,
            // anchors from (0.25, 0) to (0.75, 1) on a 1920x1080 screen give x 480, y 0, width 960
            // and height 1080.
            int x = Mathf.RoundToInt(bootScreen.Bounds.anchorMin.x * Screen.width);
            int y = Mathf.RoundToInt(bootScreen.Bounds.anchorMin.y * Screen.height);

            int width = Mathf.RoundToInt((bootScreen.Bounds.anchorMax.x - bootScreen.Bounds.anchorMin.x) * Screen.width);
            int height = Mathf.RoundToInt((bootScreen.Bounds.anchorMax.y - bootScreen.Bounds.anchorMin.y) * Screen.height);

            Texture2D screenShot = new Texture2D(width, height);

            screenShot.ReadPixels(new Rect(x, y, width, height), 0, 0, false);
            // ScreenshotFilename begins with a slash, so plain concatenation gives a path inside
            // persistentDataPath. The Screenshot property later reads the same file back as the
            // cover image.
            System.IO.File.WriteAllBytes(Application.persistentDataPath + ScreenshotFilename, screenShot.EncodeToPNG());
        }
    }

    private IEnumerator InitialisePlayerLevelling()
    {
        // Levelling may not exist yet when Initialise runs, so the subscription waits until
        // PlayerState and its Levelling are both set.
        yield return new WaitUntil(() => PlayerState.Instance != null && PlayerState.Instance.Levelling != null);

        PlayerState.Instance.Levelling.MasterLevelChanged += OnMasterLevelChanged;
    }

    private void OnMasterLevelChanged(long from, long to)
    {
        Log("CloudSaveManager.OnMasterLevelChanged");

        SaveCurrentFenbeLioUserToDisk(true);
    }

    /// <summary>
    /// Unity calls this when focus is gained and when it is lost, so both cases save to disk.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        Log("CloudSaveManager.OnApplicationFocus " + focus);
        SaveCurrentFenbeLioUserToDisk(false);
    }

    private void OnQuittingGame()
    {
        Log("CloudSaveManager.OnQuittingGame");

        CurrentState = State.Cleanup;
        // In Cleanup, ExecuteNextTask starts nothing. It only unsubscribes once no task is
        // Started; otherwise the running task's EndTask does it.
        ExecuteNextTask();
    }

    private void Cleanup()
    {
        PlatformServices.Instance.OnQuittingGame -= OnQuittingGame;
    }

    public override IEnumerator Load()
    {
        Log("CloudSaveManager.Load authenticated: " + GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());

        // Runs after sign-in or quitting. Before either, the coroutine just waits.
        yield return new WaitUntil(() => CurrentState == State.Ready || CurrentState == State.Cleanup);

        if (CurrentState == State.Ready)
        {
            Loaded = false;
            LoadTask task = new LoadTask(this);
            // If a load is already running, AddTask drops this task. The wait below still ends
            // when that running load sets Loaded.
            AddTask(task);

            // Loaded is set by OnSavedGameOpened, which may follow a conflict choice. The task
            // stays Started until then, which blocks the
            // queue.
            yield return new WaitUntil(() => Loaded);

            // Marks the task Finished and lets the queue start its next task, such as a save
            // queued by LoadThenSave.
            EndTask(task);
        }
        else if (CurrentState == State.Cleanup)
        {
            Cleanup();
        }
    }

    private IEnumerator LoadThenSave(Profile profile)
    {
        Log("CloudSaveManager.LoadThenSave authenticated: " + GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());

        yield return new WaitUntil(() => CurrentState == State.Ready || CurrentState == State.Cleanup);

        if (CurrentState == State.Ready)
        {
            Loaded = false;
            LoadTask load = new LoadTask(this);
            AddTask(load);

            // The save is queued behind the load, and ExecuteNextTask runs tasks one at a time in
            // list order, so it only starts once the load has been ended below.
            SaveTask save = new SaveTask(this) { Profile = profile };
            AddTask(save);

            yield return new WaitUntil(() => Loaded);

            EndTask(load);
        }
        else if (CurrentState == State.Cleanup)
        {
            Cleanup();
        }
    }

    public override void Save(Profile profile, bool forceWrite = false)
    {
        // Any state other than Ready defers the save, including Cleanup: in that case LoadThenSave
        // only unsubscribes and nothing is written.
        if (CurrentState != State.Ready)
        {
            StartCoroutine(LoadThenSave(profile));
        }
        else
        {
            SaveTask save = new SaveTask(this)
            {
                Profile = profile,
                ForceWrite = forceWrite
            };

            AddTask(save);
        }
    }

    private IEnumerator SaveInternal(SaveTask task)
    {
        Log(string.Format("CloudSaveManager.Save attempting to save with profile: {0}", task == null ? "task = (null)" : task.Profile.ToString()));

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        // A save can run before any load has opened the slot, or after the metadata was closed.
        // The slot is then opened here, and the save waits for the open and its data read to
        // finish.
        if (CurrentSavedGame == null || !CurrentSavedGame.Metadata.IsOpen)
        {
            Loaded = false;
            Log("CloudSaveManager.Save opening file");
            savedGameClient.OpenWithManualConflictResolution(Filename, DataSource.ReadCacheOrNetwork, true, ResolveConflict, OnSavedGameOpened);

            yield return new WaitUntil(() => Loaded);
        }

        Log(string.Format("CloudSaveManager.Save CurrentProfile: {0}", CurrentSavedGame));
        // If the open failed, CurrentSavedGame can still be null or closed. The save is then
        // skipped, and the task is still ended below.
        if (CurrentSavedGame != null && CurrentSavedGame.Metadata != null && CurrentSavedGame.Metadata.IsOpen)
        {
            Log(string.Format("CloudSaveManager.Save checking stats: force write {0}, current {1}, profile {2}", task.ForceWrite, task.Profile, CurrentSavedGame.Profile));
            // If the cloud profile belongs to a different FenbeLio user, nothing is written. The
            // profiles are fetched instead, which lets CloudSaveManager handle the mismatch.
            // ForceWrite skips this check.
            if (!task.ForceWrite && CurrentSavedGame.Profile != null && task.Profile.FenbeLioID != CurrentSavedGame.Profile.FenbeLioID)
            {
                bool requestSent = false;
                yield return FetchProfiles(CurrentSavedGame.Profile, null, (success) =>
                {
                    requestSent = true;
                });

                yield return new WaitUntil(() => requestSent);
            }
            else
            {
                // Description reads the master level from Levelling, so the metadata waits until
                // it exists.
                yield return new WaitUntil(() => PlayerState.Instance != null && PlayerState.Instance.Levelling != null);

                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder()
                    .WithUpdatedDescription(task.Description)
                    .WithUpdatedPlayedTime(ProfileTimestamp.Value.Add(TimeSpan.FromSeconds((int)Time.realtimeSinceStartup)));

                byte[] screenshot = Screenshot;
                if (screenshot != null)
                {
                    builder = builder.WithUpdatedPngCoverImage(screenshot);
                }

                bool dataWritten = false;
                SavedGameMetadataUpdate updatedMetadata = builder.Build();
                byte[] binaryData = System.Text.Encoding.UTF8.GetBytes(task.Profile.SerialisedProfile);
                Log(string.Format("CloudSaveManager.Save committing: {0} {1} SIZE: {2}", task.Description, CurrentSavedGame.Metadata.IsOpen ? "(open)" : "(closed)", binaryData.Length));
                savedGameClient.CommitUpdate(CurrentSavedGame.Metadata, updatedMetadata, binaryData, (SavedGameRequestStatus status, ISavedGameMetadata game) =>
                {
                    Log("CloudSaveManager.OnSavedGameWritten status: " + status.ToString());
                    if (status == SavedGameRequestStatus.Success)
                    {
                        // On success the returned metadata replaces the old one, because the
                        // committed metadata is no longer open for further writes.
                        UpdateProfileMetadata(game);
                        CurrentSavedGame.SetData(binaryData);
                    }

                    dataWritten = true;
                });

                yield return new WaitUntil(() => dataWritten);

                // The written bytes are parsed into the local copy whatever the status, so
                // CurrentSavedGame.Profile reflects the profile just sent.
                CurrentSavedGame.SetData(binaryData);
            }
        }

        // Every path through the save ends here, so the queue always moves on once the coroutine
        // finishes.
        EndTask(task);
    }

    private void ResolveConflict(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData)
    {
        // The resolver is kept in each copy so that a later choice, made by OnCloudProfileChosen,
        // can complete this pending open.
        SavedGame originalGame = new SavedGame(original, originalData, resolver);
        SavedGame unmergedGame = new SavedGame(unmerged, unmergedData, resolver);

        Log("CloudSaveManager.ResolveConflict original: " + originalGame.Profile + ", unmerged: " + unmergedGame.Profile);

        // Identical owners keep the original. When only one copy has a profile, that copy wins.
        // When the owners differ, the choice is deferred to the conflict popup through
        // FetchProfiles, and the open callback fires only after OnCloudProfileChosen resolves it,
        // or after the original is chosen when no profile can be fetched.
        if (originalGame.Profile != null && unmergedGame.Profile != null)
        {
            if (originalGame.Profile.FenbeLioID == unmergedGame.Profile.FenbeLioID)
            {
                Log("CloudSaveManager.ResolveConflict profiles identical");
                resolver.ChooseMetadata(original);
            }
            else
            {
                Log("CloudSaveManager.ResolveConflict fetching profiles");
                // Attaches each copy's SavedGame to its profile through AdditionalData. The
                // popup's chosen profile then leads back to the metadata and resolver to use.
                Action<Profile> onProfileAssigned = (p) =>
                {
                    if (p == originalGame.Profile) { p.AdditionalData = originalGame; }
                    if (p == unmergedGame.Profile) { p.AdditionalData = unmergedGame; }
                };

                // A fetch that gets no answer, e.g. with no network, keeps the original.
                Action onFetchFailed = () => resolver.ChooseMetadata(original);
                StartCoroutine(FetchProfiles(unmergedGame.Profile, onProfileAssigned, (success) =>
                {
                    if (!success)
                    {
                        // If the unmerged profile is the local user's, so no request is sent, the
                        // original profile is tried on its own.
                        StartCoroutine(FetchProfiles(originalGame.Profile, onProfileAssigned, null, onFetchFailed));
                    }
                }, onFetchFailed));
            }
        }
        else if (originalGame.Profile != null && unmergedGame.Profile == null)
        {
            Log("CloudSaveManager.ResolveConflict unmerged is null, choosing original");
            resolver.ChooseMetadata(original);
        }
        else if (originalGame.Profile == null && unmergedGame.Profile != null)
        {
            Log("CloudSaveManager.ResolveConflict original is null, choosing unmerged");
            resolver.ChooseMetadata(unmerged);
        }
        else
        {
            Log("CloudSaveManager.ResolveConflict original and unmerged are null");
            // Neither copy has a profile, so the original is kept and the open completes normally.
            resolver.ChooseMetadata(original);
        }
    }

    protected override void OnCloudProfileChosen(CloudConflictResolutionPopup popup)
    {
        // The attached SavedGame comes from ResolveConflict. If it is missing, no metadata is
        // chosen and the pending open is not completed here.
        SavedGame game = popup.ChosenProfile.GetAdditionalData<SavedGame>();
        if (game != null)
        {
            // Choosing metadata completes the open, which then calls OnSavedGameOpened and finally
            // sets Loaded for the waiting coroutines.
            game.ConflictResolver.ChooseMetadata(game.Metadata);
        }
    }

    private void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        Log("CloudSaveManager.OnSavedGameOpened status: " + status.ToString());

        if (status == SavedGameRequestStatus.Success)
        {
            StartCoroutine(OnSavedGameOpenedInternal(status, metadata));
        }
        else
        {
            // On failure, Loaded is still set so that waiting coroutines are released.
            // CurrentSavedGame keeps its previous value.
            Loaded = true;
        }
    }

    private IEnumerator OnSavedGameOpenedInternal(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        // The metadata is stored first so that CurrentSavedGame exists before the read callback
        // fills in its data.
        UpdateProfileMetadata(metadata);
        Log("CloudSaveManager.OnSavedGameOpened current profile: " + metadata.Description);

        bool dataRead = false;
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        // Data from a failed read is ignored, and the profile parsed before remains.
        savedGameClient.ReadBinaryData(metadata, (SavedGameRequestStatus s, byte[] data) => { Log("CloudSaveManager.OnSavedGameDataRead status: " + s.ToString()); if (CurrentSavedGame != null && s == SavedGameRequestStatus.Success) { CurrentSavedGame.SetData(data); } dataRead = true; });

        yield return new WaitUntil(() => dataRead);

        // Loaded is set only after the read completes, so waiters always see the profile that was
        // read, not just the metadata.
        Loaded = true;
    }

    private void UpdateProfileMetadata(ISavedGameMetadata metadata)
    {
        Log(string.Format("CloudSaveManager.UpdateProfileMetadata metadata {0}", metadata));

        // Null metadata clears both the save and the timestamp together, which keeps the rule that
        // a timestamp exists only with a save.
        if (metadata == null)
        {
            CurrentSavedGame = null;
            ProfileTimestamp = null;
        }
        else
        {
            if (CurrentSavedGame == null)
            {
                Log(string.Format("CloudSaveManager.UpdateProfileMetadata creating new save game"));
                CurrentSavedGame = new SavedGame(metadata, null, null);
            }

            CurrentSavedGame.Metadata = metadata;

            // The timestamp is taken only from the first metadata seen, so later commits don't add
            // this session's seconds twice. For example, 3h at first open stays the base for every
            // save until it is cleared.
            if (!ProfileTimestamp.HasValue)
            {
                ProfileTimestamp = CurrentSavedGame.Metadata.TotalTimePlayed;
            }
        }
    }

    public override void ShowUI()
    {
        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        StartCoroutine(ShowUIInternal(savedGameClient));
    }

    private IEnumerator ShowUIInternal(ISavedGameClient savedGameClient)
    {
        Log("CloudSaveManager.ShowUIInternal launching saved game UI");
        bool operationComplete = false;

        // The picker shows at most one slot, does not allow creating one and does allow deleting.
        // A cancel or other status only ends the wait.
        savedGameClient.ShowSelectSavedGameUI(Title, MaxDisplayedSavedGames, AllowCreateSavedGames, AllowDeleteSavedGames, (SelectUIStatus status, ISavedGameMetadata metadata) =>
        {
            operationComplete = true;

            if (status == SelectUIStatus.SavedGameSelected)
            {
                Log(string.Format("CloudSaveManager.ShowUIInternal current profile: {0} {1}, selected game: {2}", CurrentSavedGame == null ? "null" : CurrentSavedGame.Metadata.Description, CurrentSavedGame == null ? "null" : CurrentSavedGame.Metadata.Filename, metadata.Filename));
                Log("CloudSaveManager.ShowUIInternal loading from file: " + metadata.Description);

                // The selected metadata is stored before the file is opened, so a save that runs
                // meanwhile sees this slot.
                UpdateProfileMetadata(metadata);

                StartCoroutine(LoadGameFromUI(savedGameClient, metadata));
            }
        });

        yield return new WaitUntil(() => operationComplete);
    }

    private IEnumerator LoadGameFromUI(ISavedGameClient savedGameClient, ISavedGameMetadata metadata)
    {
        Loaded = false;
        // This open bypasses the task queue and shares the Loaded flag with the queued tasks.
        savedGameClient.OpenWithManualConflictResolution(metadata.Filename, DataSource.ReadCacheOrNetwork, true, ResolveConflict, OnSavedGameOpened);

        yield return new WaitUntil(() => Loaded);

        // A loaded profile that belongs to another FenbeLio user switches accounts. This assumes the
        // open succeeded and CurrentSavedGame is not null.
        if (!CurrentSavedGame.IsLocal)
        {
            ReLogin(CurrentSavedGame.Profile);
        }
    }
    #endregion

    #region Saved Game Helpers
    private byte[] Screenshot
    {
        get
        {
            string screenshotPath = Application.persistentDataPath + ScreenshotFilename;
            // Returns null when no capture was written, and the save then goes without a cover
            // image.
            return System.IO.File.Exists(screenshotPath) ? System.IO.File.ReadAllBytes(Application.persistentDataPath + ScreenshotFilename) : null;
        }
    }

    /// <summary>
    /// Pairs a slot's metadata with the profile parsed from its bytes. Copies from ResolveConflict
    /// also keep the resolver, while CurrentSavedGame has none.
    /// </summary>
    class SavedGame
    {
        public SavedGame(ISavedGameMetadata metadata, byte[] data, IConflictResolver resolver)
        {
            Metadata = metadata;
            Profile = null;
            ConflictResolver = resolver;
            SetData(data);
        }

        public IConflictResolver ConflictResolver { get; set; }
        public ISavedGameMetadata Metadata { get; set; }
        public Profile Profile { get; private set; }

        public void SetData(byte[] data)
        {
            // The profile is cleared first, so null or empty data leaves the copy with no profile
            // and never keeps an outdated one.
            Profile = null;

            if (data != null)
            {
                string s = System.Text.Encoding.UTF8.GetString(data);
                Log(string.Format("SavedGame.SetData {0}", s));
                if (!string.IsNullOrEmpty(s))
                {
                    // The bytes are UTF-8 text and are read back with the same encoding
                    // SaveInternal uses when it writes them.
                    Profile = new Profile(s, null);
                }
            }
        }

        /// <summary>
        /// True only when the save's FenbeLioID matches the signed-in FenbeLio user. Any missing
        /// service or user counts as not local.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                if (Profile == null) { return false; }

                FenbeLioManager manager = OnlineServiceManager.Instance.FenbeLioServer;
                if (manager == null) { return false; }

                UserService userService = manager.GetService<UserService>();
                if (userService == null || userService.CurrentUser == null) { return false; }

                return userService.CurrentUser.FenbeLioID == Profile.FenbeLioID;
            }
        }
    }

    /// <summary>
    /// Every load and save opens this one slot name. Slots picked in the UI are opened by their own
    /// filename.
    /// </summary>
    private static readonly string Filename = "ShadowWarsSaveFile";
    private static readonly string ScreenshotFilename = "/ShadowWarsScreenshot.png";
    private static readonly uint MaxDisplayedSavedGames = 1;
    private static readonly bool AllowCreateSavedGames = false;
    private static readonly bool AllowDeleteSavedGames = true;

    private SavedGame CurrentSavedGame { get; set; }
    #endregion

    #region CloudSaveManager_Android
    /// <summary>
    /// Shared completion flag: it is cleared before an open and set by OnSavedGameOpened or after
    /// the data read. Every waiting coroutine watches this one value.
    /// </summary>
    private bool Loaded { get; set; }
    /// <summary>
    /// Base played time for the slot, set once per save in UpdateProfileMetadata and extended by
    /// the session time in SaveInternal.
    /// </summary>
    private TimeSpan? ProfileTimestamp { get; set; }

    private string Title
    {
        get
        {
            Localization localization = Localization.Instance;
            if (localization != null)
            {
                return localization.Translate("CloudSave_SaveDialogTitle");
            }

            // Used as the picker title when no Localization instance exists.
            return "Load Profile";
        }
    }
    #endregion
    #region Task Queue
    /// <summary>
    /// Queue entry with a three-step state. Execute moves it to Started when async work begins, or
    /// straight to Finished when it cannot start. EndTask marks it Finished when the work
    /// completes.
    /// </summary>
    abstract class Task
    {
        public enum State
        {
            NotStarted,
            Started,
            Finished
        }

        public Task(CloudSaveManager_Android manager)
        {
            Manager = manager;
            CurrentState = State.NotStarted;
        }

        public State CurrentState { get; set; }

        protected CloudSaveManager_Android Manager { get; set; }

        public abstract void Execute();

        public override string ToString()
        {
            return string.Format("{0} [{1}]", GetType(), CurrentState.ToString());
        }
    }

    class LoadTask : Task
    {
        public LoadTask(CloudSaveManager_Android manager) : base(manager) { }

        public override void Execute()
        {
            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            if (Manager != null && savedGameClient != null)
            {
                // Started blocks the queue until Load or LoadThenSave sees Loaded and calls
                // EndTask.
                CurrentState = State.Started;
                savedGameClient.OpenWithManualConflictResolution(Filename, DataSource.ReadCacheOrNetwork, true, Manager.ResolveConflict, Manager.OnSavedGameOpened);
            }
            else
            {
                // Finishing here does not call ExecuteNextTask, so the queue moves on at the next
                // AddTask or EndTask.
                CurrentState = State.Finished;
            }
        }
    }

    class SaveTask : Task
    {
        public SaveTask(CloudSaveManager_Android manager) : base(manager) { }

        public Profile Profile { get; set; }
        public bool ForceWrite { get; set; }
        public string Description
        {
            get
            {
                // Without Levelling the description falls back to level 0.
                if (PlayerState.Instance != null && PlayerState.Instance.Levelling != null)
                {
                    long masterLevel = PlayerState.Instance.Levelling.MasterLevel;
                    Localization localization = Localization.Instance;

                    if (localization != null)
                    {
                        return localization.TranslateWithParameter("CONFLICT_POPUP_MASTER_LEVEL") + ": " + masterLevel;
                    }

                    return "Master Level: " + masterLevel;
                }

                return "Master Level: 0";
            }
        }

        public override void Execute()
        {
            if (Manager != null)
            {
                CurrentState = State.Started;
                // SaveInternal ends this task itself when it finishes.
                Manager.StartCoroutine(Manager.SaveInternal(this));
            }
            else
            {
                CurrentState = State.Finished;
            }
        }
    }

    void AddTask(LoadTask t)
    {
        // Clears every LoadTask that isn't running, whether pending or finished. The returned list
        // is only counted for the log.
        List<Task> removed = Tasks.RemoveIf(s => s.GetType() == t.GetType() && s.CurrentState != Task.State.Started);
        Task inprogress = Tasks.Find(s => s is LoadTask && s.CurrentState == Task.State.Started);
        Log(string.Format("CloudSaveManager.AddTask(LoadTask): Num Removed {0}, In Progress: {1}", removed.Count, inprogress));

        // A load already running makes the new one redundant, so it is not queued.
        if (inprogress == null)
        {
            Tasks.Add(t);
            ExecuteNextTask();
        }
    }

    void AddTask(SaveTask t)
    {
        // Removes saves that aren't Started, except pending force-writes. For example, with
        // pending normal save A, pending forced save B and running save C, adding D drops A and
        // leaves B, C, D. Finished saves are always dropped.
        List<Task> removed = Tasks.RemoveIf(s => !(s is SaveTask && ((SaveTask)s).ForceWrite && (s.CurrentState != Task.State.Finished)) && (s.GetType() == t.GetType() && s.CurrentState != Task.State.Started));
        Tasks.Add(t);

        Log("CloudSaveManager.AddTask(SaveTask): Num Removed " + removed.Count);

        ExecuteNextTask();
    }

    void ExecuteNextTask()
    {
        // While quitting no task is started. The listener is removed only when nothing is running,
        // otherwise EndTask removes it later.
        if (CurrentState == State.Cleanup)
        {
            bool hasInProgressTasks = false;

            for (int i = 0; i < Tasks.Count; i++)
            {
                if (Tasks[i].CurrentState == Task.State.Started)
                {
                    hasInProgressTasks = true;
                    break;
                }
            }

            if (!hasInProgressTasks)
            {
                Cleanup();
            }

            Log("CloudSaveManager.ExecuteNextTask game is quitting - do nothing");
        }
        else
        {
            // Only one task runs at a time: any Started task stops the queue here.
            for (int i = 0; i < Tasks.Count; i++)
            {
                if (Tasks[i].CurrentState == Task.State.Started)
                {
                    Log("CloudSaveManager.ExecuteNextTask task in progress. Tasks: " + LogTasks(Tasks));
                    return;
                }
            }

            // The first pending task in list order runs. Finished tasks stay in the list until
            // AddTask removes them.
            for (int i = 0; i < Tasks.Count; i++)
            {
                if (Tasks[i].CurrentState == Task.State.NotStarted)
                {
                    Log("CloudSaveManager.ExecuteNextTask starting " + Tasks[i].GetType().ToString() + ". Count: " + Tasks.Count);
                    Tasks[i].Execute();
                    return;
                }
            }
        }
    }

    void EndTask(Task t)
    {
        Log("CloudSaveManager.EndTask " + t.GetType().ToString());

        // The task is marked Finished even if AddTask never queued it, which is harmless because
        // only listed tasks are scanned.
        t.CurrentState = Task.State.Finished;

        if (CurrentState == State.Cleanup)
        {
            Cleanup();
        }
        else
        {
            ExecuteNextTask();
        }
    }

    static string LogTasks(List<Task> tasks)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Lists each task's type and state, separated by spaces, for the queue log.
        for (int i = 0; i < tasks.Count; i++)
        {
            sb.Append(tasks[i].ToString());
            sb.Append(" ");
        }
        return sb.ToString();
    }

    List<Task> Tasks { get; set; }
    #endregion
}
