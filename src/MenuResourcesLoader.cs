/*
 * Prepares the menu scene: frees unused assets, waits for the online service, synchronises server
 * time, starts a throttled inbox refresh and sets the menu loading text.
 */
using System.Collections;
using MM;
using MM.Online;
using MelriLor;
using MelriLor.Core;
using UnityEngine;

public class MenuResourcesLoader : MonoBehaviour, ISceneLoader
{
	public bool InitializeTracking = true;
	public bool InitializeAchievments = true;

	public IEnumerator Load()
	{
		yield return Resources.UnloadUnusedAssets();

		yield return new WaitUntil( () => OnlineServiceManager.Instance.Ready );

        AsyncMMOperation<ServerResponse> syncRequest = Services.TimeService.Synchronise( true );
		yield return syncRequest;
        
		// Not awaited; the refresh runs in the background.
		SceneSingleton<BootLoader>.Instance.RefreshInboxMessage();

		SceneSingleton<BootLoader>.Instance.LoadingDetailText = "LOADING_MENU";
	}

	private void OnEnable()
    {
    }

    public IEnumerator Unload()
    {
		yield break;
    }
}
