/*
 * Sets up Google Play Games sign-in, the screen recorder, cloud saves and player spend stats, and
 * coordinates an orderly quit. Initialise must run first: it creates the components, activates
 * Play Games with saved games enabled and attempts a sign-in at launch. Two PlayerPrefs flags
 * record whether sign-in was requested and whether it succeeded, and a coroutine clears them when
 * the player signs out. QuitGame waits for OnQuittingGame subscribers to finish before exiting.
 */
using MelriLor.Analytics;
using MelriLor.Analytics.Legacy;
using MelriLor.Core;
using MelriLor.Social;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

using System.Collections;
using UnityEngine;
using System;

public class PlatformServices : Singleton<PlatformServices> 
{
	public CloudSaveManager CloudSaveManager { get; private set; }
	public ScreenRecorderManager ScreenRecorder { get; private set; }
	public MMPlayerStats PlayerStats { get; private set; }

	public Action<bool> OnAuthenticated;
	public Action OnQuittingGame;

    const string GPGSRequestedSignInKey = "GPG_RequestedSignIn";
    const string GPGSHasSignedInKey = "GPG_HasSignedIn";

	public void Initialise()
	{
		gameObject.AddComponent<AchievementsReporter>();

		GameObject screenRecorderObj = new GameObject( "ScreenRecorder" );
		screenRecorderObj.transform.SetParent( transform );

		ScreenRecorder = new ScreenRecorderManager
		(
			screenRecorderObj.AddComponent<MelriLor.Social.ScreenRecorder>(),
			screenRecorderObj.AddComponent<ScreenRecorderSettings>()
		);

		PlayerStats = new MMPlayerStats();

		CloudSaveManager = gameObject.AddComponent<CloudSaveManager_Android>();
		CloudSaveManager.Initialise( this );

		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().
		EnableSavedGames().
		Build();

		PlayGamesPlatform.InitializeInstance( config );
		PlayGamesPlatform.Activate();

		Authenticate( true, null );
	}

	public void Authenticate( Action<bool> onAuthenticated )
	{
		Authenticate( false, onAuthenticated );
	}

	private void Authenticate( bool onLaunch, Action<bool> onAuthenticatedCallback )
	{
		// Sign-in is silent only at launch and only if it was requested before. The very first
		// launch, or the first launch after a detected sign-out, shows the interactive flow, and
		// explicit Authenticate calls are never silent.
		bool silent = PlayerPrefs.GetInt( GPGSRequestedSignInKey, 0 ) == 1;
		PlayerPrefs.SetInt( GPGSRequestedSignInKey, 1 );

		PlayGamesPlatform.Instance.Authenticate( (bool success) =>
		{
			if( success )
			{
				PlayerPrefs.SetInt( GPGSHasSignedInKey, 1 );

				// Stats are fetched and the sign-out watcher started only when the platform also
				// reports itself authenticated.
				if( PlayGamesPlatform.Instance.IsAuthenticated() )
				{
                    PlayerStats.FetchStats();

					StartCoroutine( CheckForSignOut() );
				}
			}

			// Callbacks fire on failure as well as on success: the per-call callback first, then
			// the OnAuthenticated event.
			FireOnAuthenticatedCallbacks( onAuthenticatedCallback, success );
		},
		silent && onLaunch );
	}

    void FireOnAuthenticatedCallbacks( Action<bool> onAuthenticatedCallback, bool success )
    {
        if( onAuthenticatedCallback != null )
        {
            onAuthenticatedCallback( success );
        }

        if( OnAuthenticated != null )
        {
            OnAuthenticated( success );
        }
	}

	private IEnumerator CheckForSignOut()
	{
		// Once the platform stops reporting authenticated, both flags are cleared so the next
		// launch signs in interactively.
		yield return new WaitWhile( () => PlayGamesPlatform.Instance.IsAuthenticated() );
		// This will happen if player signs out via obscure system app.
		PlayerPrefs.SetInt( GPGSRequestedSignInKey, 0 );
		PlayerPrefs.SetInt( GPGSHasSignedInKey, 0 );
	}

	public void QuitGame()
	{
		StartCoroutine( QuitGameCoroutine() );
	}

	private IEnumerator QuitGameCoroutine()
	{
		SceneSingleton<RequestBlockerScreen>.Instance.Show();
		GameObject loading = PopupManager.CreateLoadingSpinner( null );

		// Wait for a save to finish uploading before quitting the game.
		if( OnQuittingGame != null )
		{
			OnQuittingGame();
			// The wait ends only when every handler has unsubscribed; with no subscribers the game
			// quits at once.
			yield return new WaitUntil( () => { return OnQuittingGame == null || OnQuittingGame.GetInvocationList().Length == 0; } );
		}

		Destroy( loading );
		SceneSingleton<RequestBlockerScreen>.Instance.Hide();

		UnityEngine.Application.Quit();
	}
}

public class MMPlayerStats
{
	private float m_totalSpendNext28Days;

	public float PredictedSpend28Days { get { return m_totalSpendNext28Days; } }

	public void FetchStats()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.GetPlayerStats( (CommonStatusCodes statusCode, PlayerStats stats) =>
		{
			// A failed or empty result keeps the previous value, which is 0 before any successful
			// fetch.
			if( statusCode <= CommonStatusCodes.Success && stats.HasTotalSpendNext28Days() )
			{
				m_totalSpendNext28Days = stats.TotalSpendNext28Days;
			}
		} );
	}
}
