/*
 * Drives the boot sequence and also serves as the shared loading screen for later scene changes.
 * Load runs the boot in order: it waits for connectivity, fades in the boot screen, loads the game
 * manifest and starts the core asset download. It then runs login alongside monster and
 * localization loading, and finally plays the story intro on a first battle or refreshes inbox and
 * alliance data otherwise. Loading and Loaded bracket other scene loads by showing and hiding the
 * spinner, camera and loading canvas. Static fields keep boot analytics progress, detail-text
 * timing and the inbox throttle across instances, and a timed slider animation stands in for real
 * progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System;
using MelriLor.Core;


public class BootLoader : SceneSingleton<BootLoader>, ISceneLoader
{
	// FIELDS
	[SerializeField] private GameObject m_loadingScreen;
	[SerializeField] private Camera m_camera;
	[SerializeField] private GameObject m_wifi;
	[SerializeField] private Slider m_slider;
	[SerializeField] private BootSpinner m_spinner;
	[SerializeField] private GameObject m_mainBootScreen;
	[SerializeField] private Image m_blackScreen;
	[SerializeField] private Text m_pcubeUserID;
	[SerializeField] private Text[] m_loadingDetails;
	[SerializeField] private GameManifestDownloader m_downloader;
	[SerializeField] private bool m_isDebug;
	[SerializeField] private PreloadedAssetDownloadList m_iosAssetsToDownload;

	private PlayerState m_player;
	private float m_loadingPct;
	private CoreAssetDownload m_coreAssetDownloadProcedure;

	/// <summary>
	/// Handle of the running slider animation, kept so SlideProgress can stop it before starting
	/// the next one.
	/// </summary>
	private IEnumerator m_fakeLoadingSlider;

	[SerializeField] string m_introStoryScene = "StoryIntro";
	/// <summary>
	/// Minimum seconds of real time between two inbox refreshes; see RefreshInboxMessageCoroutine.
	/// </summary>
	[SerializeField] float m_inboxRequestIntervalThreshold = 180f;

	/// <summary>
	/// Count of boot analytics events sent so far; zero makes the next LogBootAnalytics call
	/// restart the boot timer.
	/// </summary>
	private static int s_bootProgression;

	private static bool s_isBooting = true;
	/// <summary>
	/// Real time at which boot analytics timing started; each event reports the seconds elapsed
	/// since this.
	/// </summary>
	private static float s_realTimeBootStart = 0.0f;

	//Cache the last inbox request so we don't flood the server on fast exit / login
	private static float s_lastInboxRequest = float.NegativeInfinity;

	// Logging
	private static float s_startLoadingTime;
	/// <summary>
	/// Detail text key currently shown, logged with its duration when the next text replaces it.
	/// </summary>
	private static string s_lastLoadingText;

	// PROPERTIES
	public bool ShowMapIntro { get; set; }

	// Required to avoid the camera render being cleared. Otherwise
	// the other cameras render before this camera.
	public GameObject LoadingScreen { get { return m_loadingScreen; } }

    /// <summary>
    /// Becomes true once Load has passed login, tutorial setup and funnel tracking, or straight
    /// away in debug mode; it stays false if the story intro is canceled.
    /// </summary>
    public bool IsLoaded
    {
        get; private set;
    }

	/// <summary>
	/// Write-only. An empty value clears the labels and restarts the timer. A non-empty value first
	/// logs how long the previous text was shown, then is translated and written to every detail
	/// label. Stack traces are turned off around that log line and set back to ScriptOnly
	/// afterwards.
	/// </summary>
	public string LoadingDetailText
	{
		set
		{
			if ( string.IsNullOrEmpty( value ) ) {
				s_startLoadingTime = Time.realtimeSinceStartup;
			}
			else {
				Application.SetStackTraceLogType( LogType.Log, StackTraceLogType.None );
				MM.Log.DebugYellow("{0}: {1}", s_lastLoadingText, Time.realtimeSinceStartup - s_startLoadingTime);
				Application.SetStackTraceLogType( LogType.Log, StackTraceLogType.ScriptOnly );
			}
			s_lastLoadingText = value;

			string toShow = string.IsNullOrEmpty( value ) ? string.Empty : Localization.Instance.Translate( value );
			for ( int i = 0; i < m_loadingDetails.Length; i++)
			{
				m_loadingDetails[i].text = toShow;
			}
		}
	}

	/// <summary>
	/// Resets the static boot state, which outlives scene reloads; tracking and funnel are only
	/// initialised outside debug mode.
	/// </summary>
	private void Awake()
	{
		s_bootProgression = 0;
		s_isBooting = true;

		ShowMapIntro = true;
		IsLoaded = false;

		if (!m_isDebug)
		{
			Tracking.Instance.Init();
			Funnel.Init();
		}

		// Make sure to load the singleton so we can listen to the back button
		BackButtonHandler m_backHandler = BackButtonHandler.Instance;
	}

	private void OnEnable()
	{
		NetworkState.NetworkStateChanged += this.OnNetworkStateChanged;
	}

	private void OnDisable()
	{
		NetworkState.NetworkStateChanged -= this.OnNetworkStateChanged;
	}

	/// <summary>
	/// Shows the wifi warning only while offline.
	/// </summary>
	private void OnNetworkStateChanged( NetworkState.Status status )
	{
		m_wifi.SetActive( status == NetworkState.Status.Offline );
	}

	/// <summary>
	/// Moves the slider from 'from' to 'to' over 'seconds' of scaled time. The last step overshoots
	/// 1, but Mathf.Lerp clamps it, so the slider lands exactly on 'to'. With seconds of zero or
	/// less the loop never runs and the slider is not moved.
	/// </summary>
	private IEnumerator AnimateSliderOverTime( float from, float to, float seconds )
	{
		float animationTime = 0.0f;
		while (animationTime < seconds)
		{
			animationTime += Time.deltaTime;
			float lerpValue = animationTime / seconds;
			m_slider.value = Mathf.Lerp( from, to, lerpValue );
			yield return null;
		}
	}

	// LOAD
	public IEnumerator Load()
	{
		// Starts fully black; FadeBlackScreen later fades it out.
		m_blackScreen.color = Color.black;
		m_blackScreen.gameObject.SetActive(true);

		// This singleton has to get created in the background and requires http coroutines.
		Singleton<DeviceQualityManager>.Instance.Initialise();

		// Gives the connection half a second to come up before any popup; the wait ends early as
		// soon as the state is no longer offline.
		float silentInternetWaitTime = Time.unscaledTime + 0.5f;

		// Wait for silent internet
		yield return new WaitWhile( () => silentInternetWaitTime > Time.unscaledTime
									&& NetworkState.CurrentState == NetworkState.Status.Offline );

		// If we're still offline, show the popup
		while (NetworkState.CurrentState == NetworkState.Status.Offline)
		{
			// The popup is shown again after each dismissal until the network state leaves
			// offline.
			ErrorContext offlineErrorContext = new ErrorContext(Singleton<Localization>.Instance.Translate("NOT_CONNECTED"), "OK", null, ButtonType.CTP, ButtonType.Normal, "ERROR");
			yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(offlineErrorContext);
		}

		// The screen is kept awake for the whole boot; Loaded sets it back to the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_mainBootScreen.SetActive(true);
        FadeBlackScreen();

        yield return m_spinner.Hide();
		// An empty value restarts the per-step timer used by the LoadingDetailText logging.
		LoadingDetailText = string.Empty;

        // Each LogBootAnalytics call marks one boot step and sends the next progression number.
        LogBootAnalytics();

        Singleton<PlatformServices>.Instance.Initialise();

        Funnel.Track("boot_loading_start");

        LogBootAnalytics();

        m_downloader.enabled = true;
        // Slider animations are cosmetic and run alongside the real work; each new target
        // interrupts the previous animation.
        SlideProgress(0.30f, 5.0f);
        yield return GameManifest.Load();

        LogBootAnalytics();

        // The core asset download runs as its own coroutine and is only awaited near the end of
        // Load, if it is still unfinished.
        m_coreAssetDownloadProcedure = new CoreAssetDownload(this, m_iosAssetsToDownload);
        StartCoroutine(m_coreAssetDownloadProcedure);

		// Local guard condition to get this guy loaded but bypass all the special per platform code
		if ( m_isDebug ) {
			// Marks the boot done and loaded without the login, monster, localization or intro
			// steps.
			s_isBooting = false;
			this.IsLoaded = true;
			yield break;
		}
// Connection with webserver REQUIRED
		
        Singleton<Achievements>.Instance.Init();

		SlideProgress( 0.40f, 2.0f );

		m_player = Singleton<PlayerState>.Instance;
		// Login runs alongside the monster and localization loads below and is joined later by
		// yield return loginCoroutine.
		var loginCoroutine = StartCoroutine( WaitForSuccessfulLogin( m_player ) );

		// Detail texts are localization keys; the setter translates them.
		SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_MONSTER_DATABASE";
		// We have to load monster factory so we have monster manifests for when we load the banners
		yield return Singleton<MonsterFactory>.Instance.Load();
        LogBootAnalytics();

        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_LOCALIZATION";
        yield return Singleton<Localization>.Instance.InitialiseAsync();

        LogBootAnalytics();

        SlideProgress( 0.50f, 2.0f );

		// Wait for login to be complete before we can proceed deeper into the boot sequence.
        yield return loginCoroutine;

        // Queue up the next city we will be visiting for prefetching assets.
        EnqueueCityPrefetch( m_player );

        // Wait here for the hackcity prefetches to get properly assigned.
        // Assets needing to come from streaming assets also require a frame to come in.
        yield return null;

        LogBootAnalytics();

        Tracking.Login();
        SlideProgress( 0.90f, 4.0f );

		// On a first battle the story intro scene is played additively in place of the inbox and
		// alliance refresh.
		if (NUF.FirstBattle())
		{	
			yield return SceneManager.LoadSceneAsync( m_introStoryScene, LoadSceneMode.Additive );

			Scene introScene = SceneManager.GetSceneByName( m_introStoryScene );
			bool needReset = false;
			// Only the first root with a StoryIntro is played; if no root has one, nothing is
			// played and the scene is unloaded straight away.
			foreach( GameObject root in introScene.GetRootGameObjects( ) )
			{
				//Null check is needed - an unloaded script component counts as a game object even though
				//Unity destroys it for us on scene load
				if(!root)
					continue;

				StoryIntro storyIntro = root.GetComponent<StoryIntro>();
				if( storyIntro != null )
				{
					m_loadingScreen.SetActive( false );
					storyIntro.gameObject.SetActive( true );
					// The loading screen is hidden only while the intro plays and is shown again
					// once it completes.
					yield return new WaitUntil( () => storyIntro.Completed );

					needReset = storyIntro.Canceled;
					break;
				}
			}
			m_loadingScreen.SetActive(true);
			m_camera.gameObject.SetActive(true);

			SceneManager.UnloadScene( introScene.buildIndex );

			// A canceled intro rewinds the slider and ends Load without setting IsLoaded or
			// running any later step.
			if( needReset )
			{
				SlideProgress( 0.0f, 0.10f );
				yield break;
			}
		}
        else
        {
            // Throttled by m_inboxRequestIntervalThreshold, so repeated boots within a short time
            // send no new request.
            RefreshInboxMessage();
			if( Singleton<PlayerState>.Instance.Alliance.IsAlliance )
			{
				var allianceCoroutine = StartCoroutine( MM.Online.Requests.AllianceRequest.GetUserAlliance( true ) );
				yield return allianceCoroutine;
			}
			LogBootAnalytics();
        }

        Singleton<TutorialManager>.Instance.Init();

        LogBootAnalytics();

        Funnel.Track( "boot_loading_end" );

        // IsLoaded is set before the remaining core asset download is awaited.
        IsLoaded = true;

        // Initialise the social share
        object dummy = Singleton<SocialShareManager>.Instance;

        LogBootAnalytics();

        // If background downloads are still running, progress tracking is switched on and Load
        // waits for them under the LOADING_DOWNLOADS text.
        if ( !m_coreAssetDownloadProcedure.DownloadFinished )
        {
            m_coreAssetDownloadProcedure.TrackProgress = true;

	        SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_DOWNLOADS";
            yield return m_coreAssetDownloadProcedure;
        }

		// Runs only after all downloads have finished.
		GameManifest.UnloadAllBundlesRetainingAssets();

		LogBootAnalytics();

		// Stops LogBootAnalytics from sending events until Awake resets the counter to zero.
		s_isBooting = false;

		SlideProgress( 1.0f, 4.0f );

		if(!NUF.FirstBattle())
		{
			MelriLor.CrossPromo.CrossPromo.Instance.CheckForPromo();
		}
    }

	public void RefreshInboxMessage()
	{
		StartCoroutine( RefreshInboxMessageCoroutine() );
	}

	/// <summary>
	/// Refreshes only when more than m_inboxRequestIntervalThreshold seconds of real time have
	/// passed since the last refresh. The timestamp is taken before the request, so calls made
	/// during it are throttled too, and starting from negative infinity lets the first call always
	/// pass. Example: with the default 180 s, a refresh at 100 s blocks calls until just after 280
	/// s.
	/// </summary>
	public IEnumerator RefreshInboxMessageCoroutine()
	{
		float currTime = Time.realtimeSinceStartup;
		if( currTime - s_lastInboxRequest > m_inboxRequestIntervalThreshold )
		{
			s_lastInboxRequest = currTime;

			var inboxRequest = MM.Online.Inbox.RefreshFenbeLioMessages();
			yield return inboxRequest;
		}
	}

	/// <summary>
	/// Sends one funnel.boot event per call while booting, numbered by s_bootProgression, and
	/// flushes analytics immediately. A counter of zero restarts the boot timer and turns booting
	/// back on, so the first call after Awake always reports.
	/// </summary>
	public static void LogBootAnalytics()
	{
		if ( s_bootProgression == 0 ) {
			s_isBooting = true;
			s_realTimeBootStart = Time.realtimeSinceStartup;
		}

		if ( s_isBooting ) {
			MelriLor.Analytics.AnalyticEvent bootAnalytics =  new MelriLor.Analytics.AnalyticEvent( "funnel.boot" )
				.Add( "Progression", s_bootProgression )
				.Add( "Branch", 0 )
				.Add( "Version", 1 )
				.Add( "SecondsSinceBoot", Time.realtimeSinceStartup - s_realTimeBootStart );

			bootAnalytics.Send();
			MelriLor.Analytics.Analytics.Instance.Flush();

			s_bootProgression++;
		}
	}
	
	void EnqueueCityPrefetch( PlayerState player )
	{
		m_coreAssetDownloadProcedure.PrefetchCity( player );
	}

	/// <summary>
	/// Restarts the progress animation from the slider's current value, so switching to a new
	/// target never makes the bar jump. The 'delay' argument is the animation's duration.
	/// </summary>
	public void SlideProgress( float to, float delay )
	{
		if ( m_fakeLoadingSlider != null ) {
			StopCoroutine( m_fakeLoadingSlider );
		}

		m_fakeLoadingSlider = AnimateSliderOverTime( m_slider.value, to, delay );
		StartCoroutine( m_fakeLoadingSlider );
	}

	private void FadeBlackScreen()
	{
		StartCoroutine(FadeBlackScreenCoroutine());
	}

	/// <summary>
	/// Fades the overlay's alpha linearly from 1 to 0 over 0.75 s of scaled time; for example,
	/// alpha is 0.5 at 0.375 s in. The overlay is disabled when the fade ends.
	/// </summary>
	private IEnumerator FadeBlackScreenCoroutine()
	{
		float endTime = Time.time + 0.75f;

		Color color = m_blackScreen.color;

		while (Time.time < endTime)
		{
			float alpha = (endTime - Time.time) / 0.75f;
			color.a = alpha;
			m_blackScreen.color = color;
			yield return null;
		}
        
        m_blackScreen.gameObject.SetActive(false);
    }

	/// <summary>
	/// Waits for the online service, then logs in and retries until a login succeeds. For the first
	/// two failures, the wait before the next attempt is a Random.Range draw bounded by 2.5 s and
	/// three times the previous delay, capped at 30 s. From the third failure on, each failure
	/// instead shows a resubmit popup and waits for an answer. A banned user is held in this
	/// coroutine forever, so Load never gets past its login join. On success the user's ID is shown
	/// in m_pcubeUserID.
	/// </summary>
	private IEnumerator WaitForSuccessfulLogin( PlayerState player )
	{
		yield return new WaitUntil( () => MM.Online.OnlineServiceManager.Instance.Ready );

		float retryDelayBase = 2.5f;
		float retryDelayMax = 30.0f;
		float retryDelay = 0;
		int retryCount = 0;
		int maxRetryCount = 3;

		var loginRequest = MM.Online.MonsterMasterUser.Login( m_player, GateLoginResponseDispatch );

		bool waitingForSuccessfulLogin = true;
		while ( waitingForSuccessfulLogin ) {
			yield return loginRequest;

			waitingForSuccessfulLogin = !loginRequest.IsSuccessful;

			// ban handling here

			if ( loginRequest.Status.FenbeLioError == MelriLor.FenbeLio.Error.LoginFailed ) {

			}
			else if ( loginRequest.Status.FenbeLioError == MelriLor.FenbeLio.Error.InvalidFacebookToken
				   || loginRequest.Status.FenbeLioError == MelriLor.FenbeLio.Error.InvalidGoogleToken ) {
			}
			else if ( loginRequest.Status.FenbeLioError == MelriLor.FenbeLio.Error.UserBanned ) {
				while ( true )
				{
					yield return null;
				}
			}

			if ( waitingForSuccessfulLogin ) {
				retryCount++;
				if (retryCount >= maxRetryCount)
				{
					ErrorContext context = new ErrorContext(loginRequest.Status, "RESUBMIT");
					SceneSingleton<ErrorPopup>.Instance.Show(context);
					// The popup result is only waited for, not read; a new login is sent whatever
					// the answer.
					yield return new WaitWhile(()=>context.Result==ErrorContext.Response.Unknown);
				}
				else
				{
				    retryDelay = Mathf.Min( retryDelayMax, UnityEngine.Random.Range( retryDelayBase, retryDelay * 3.0f ) );
				    yield return new WaitForSeconds( retryDelay );
				}
			    loginRequest = MM.Online.MonsterMasterUser.Login( m_player, GateLoginResponseDispatch );
			}
		}

		var userService = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
		m_pcubeUserID.text = Singleton<Localization>.Instance.TranslateWithParameter( "FENBELIO_ID",
                    userService.CurrentUser.FenbeLioID );
	}

	/// <summary>
	/// Passed to every Login call; reports whether the monster factory, which Load loads alongside
	/// login, has finished loading.
	/// </summary>
	private bool GateLoginResponseDispatch()
	{
		return MonsterFactory.IsLoaded;
	}

	// UNLOAD
	public IEnumerator Unload()
	{
		var playerService = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>();
		ShowBlackScreen();
		ShowMapIntro = true;
		playerService.Logout();	
		yield break;
	}

	/// <summary>
	/// Brings up the loading camera and canvas with an opaque black overlay; within this class only
	/// Load's fade clears it again.
	/// </summary>
	public void ShowBlackScreen()
	{
		m_camera.gameObject.SetActive( true );
		m_loadingScreen.SetActive( true );
		m_blackScreen.color = Color.black;
		m_blackScreen.gameObject.SetActive( true );
	}

	/// <summary>
	/// Shows the loading screen for a scene change and keeps the screen awake until Loaded. The
	/// spinner's Show returns true only for the battle versus screen, which then renders through
	/// m_camera; otherwise the canvas gets no world camera.
	/// </summary>
	public void Loading( bool enteringBattle=false )
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_mainBootScreen.SetActive( false );
		Canvas a = m_loadingScreen.GetComponent<Canvas>();
		if( m_spinner.Show( enteringBattle ) )
		{
			a.worldCamera = m_camera;
		}
		else
		{
			a.worldCamera = null;
		}
		m_camera.gameObject.SetActive( true );
		m_loadingScreen.SetActive( true );
        SceneSingleton<WindowManager>.Instance.Camera = m_camera;
        LoadingDetailText = string.Empty;
	}

	/// <summary>
	/// Closes a Loading call. It logs how long the last detail text was shown and lets the screen
	/// sleep again. It then hides the spinner, waiting for the versus exit animation, before
	/// switching off the camera and loading screen.
	/// </summary>
	public void Loaded()
	{
		Application.SetStackTraceLogType( LogType.Log, StackTraceLogType.None );

		MM.Log.DebugYellow("{0}: {1}", s_lastLoadingText, Time.realtimeSinceStartup - s_startLoadingTime);
		Application.SetStackTraceLogType( LogType.Log, StackTraceLogType.ScriptOnly );

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		StartCoroutine(LoadedCoroutine());
	}

    private IEnumerator LoadedCoroutine()
    {
        yield return m_spinner.Hide(true);
        m_camera.gameObject.SetActive(false);
		m_loadingScreen.SetActive(false);
	}
}
