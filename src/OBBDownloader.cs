/*
 * Prepares the game to start on Android by making sure external storage can be read and the main
 * expansion (OBB) file is present, then loads the Boot scene. MainCoroutine requests the storage
 * permission, moving from the system prompt to an explained request and then to the app settings.
 * If no storage path is found, it reports this and stops; otherwise it starts the download and
 * polls until the OBB path appears. On other platforms it loads Boot straight away.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class OBBDownloader : MonoBehaviour
{
    /// <summary>
    /// Cleared in Start, then set to the text LOADING_OBB while the OBB downloads.
    /// </summary>
    [SerializeField] public Text m_loadingDetail;

    /// <summary>
    /// Key passed to Localization.Translate for the message shown when no expansion path is
    /// available.
    /// </summary>
    public string StorageUnavailableText;

    string m_expPath;
    string m_obbPath;

	void Start ()
	{
		m_loadingDetail.text = string.Empty; 
		StartCoroutine ( MainCoroutine() );
    }

    public IEnumerator MainCoroutine()
    {
        if ( GooglePlayDownloader.RunningOnAndroid() )
        {
            PermissionsManager permissionManager = MelriLor.Core.Singleton<PermissionsManager>.Instance;
            if (!permissionManager.IsPermissionAllowed(PermissionsManager.Permission.ReadExternalStorage))
            {
                // No rationale is offered before the first request either, so the system prompt is
                // tried once first; a refusal that still offers no rationale goes to the settings loop.
                bool denied = !permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.ReadExternalStorage);
                // Example: on a first launch no rationale is offered, so the prompt is shown once;
                // if the user grants it, denied stays false and the permission is allowed, which
                // skips both loops below.
                if (denied)
                {
                    bool firstResponse = false;
                    permissionManager.RequestPermissions((bool b) => { denied = !b; firstResponse = true; }, PermissionsManager.Permission.ReadExternalStorage);
                    yield return new WaitUntil(() => { return firstResponse; });
                    // A refusal that now offers a rationale clears denied, so the explained
                    // request loop runs instead of the settings loop.
                    denied = denied && !permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.ReadExternalStorage);
                }
                if (!denied && !permissionManager.IsPermissionAllowed(PermissionsManager.Permission.ReadExternalStorage))
                {
                    bool userResponeded = false;
                    // Repeats the explanation popup and the request while the user refuses and
                    // Android still allows a rationale; a refusal with no rationale leaves denied
                    // true, which leads to the settings loop.
                    do
                    {
                        string text = MelriLor.Core.Singleton<Localization>.Instance.Translate("ANDROID_PERMISSION_DESC");
                        ErrorContext errorPopupContext = new ErrorContext(text, "OK", null, ButtonType.CTP, ButtonType.Normal, "ANDROID_PERMISSION_TITLE", ErrorContext.ButtonDetails.None, false, null, 0, null);
                        yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(errorPopupContext);

                        userResponeded = false;
                        permissionManager.RequestPermissions((bool b) =>
                            {
                                denied = !b; userResponeded = true;
                            },
                            PermissionsManager.Permission.ReadExternalStorage);

                        yield return new WaitUntil(() => { return userResponeded; });
                    }
                    while (denied && permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.ReadExternalStorage));
                }

                if (denied) // doesnt allow the reasoning, goto settings still need it
                {
                    do
                    {
                        string text = MelriLor.Core.Singleton<Localization>.Instance.Translate("ANDROID_PERMISSION_GO_SETTINGS_DESC");
                        ErrorContext errorPopupContext = new ErrorContext(text, "ANDROID_GO_SETTINGS", null, ButtonType.CTP, ButtonType.Normal, "ANDROID_PERMISSION_TITLE", ErrorContext.ButtonDetails.None, false, null, 0, null);
                        yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(errorPopupContext);

                        permissionManager.SendUserToSettings();
                        // Gives the settings screen a moment before the permission is checked
                        // again; the loop ends only once the permission is granted.
                        yield return new WaitForSeconds(0.5f);
                    }
                    while (!permissionManager.IsPermissionAllowed(PermissionsManager.Permission.ReadExternalStorage));
                }
            }


            m_expPath = GooglePlayDownloader.GetExpansionFilePath();
			Debug.Log(m_expPath);

            if ( string.IsNullOrEmpty( m_expPath ) )
            {
                Debug.Log("OMG BADNESS BADNESS BADNESS!");

                string text = MelriLor.Core.Singleton<Localization>.Instance.Translate(StorageUnavailableText);
				ErrorContext errorPopupContext = new ErrorContext(text, "OK", null, ButtonType.CTP, ButtonType.Normal, "ERROR", ErrorContext.ButtonDetails.None, false, null, 0, null);
                yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait( errorPopupContext );
                // Stops here after the popup closes, without loading any scene.
                yield break;
            }

            m_obbPath = GooglePlayDownloader.GetMainOBBPath ( m_expPath );
			Debug.Log("OBB Path:" + m_obbPath);

            // A null path means the OBB file is not present yet.
            if ( m_obbPath == null )
                yield return FetchOBBFromGooglePlay();
            else
                LoadMainMenuScene();
        }
        else
            LoadMainMenuScene();
    }

    public void OnDownloadPressed()
    {
        StartCoroutine ( FetchOBBFromGooglePlay() );
    }

    IEnumerator FetchOBBFromGooglePlay()
    {
		Debug.Log("Download OBB file");
		GooglePlayDownloader.FetchOBB();

		m_loadingDetail.text = "LOADING_OBB";

       // Checks once per second, with no limit, until the downloader reports a path.
       do
        {
			yield return new WaitForSeconds (1f);
			m_obbPath = GooglePlayDownloader.GetMainOBBPath(m_expPath);
			Debug.Log("DL OBB, OBB Path: " + m_obbPath);
		} while(m_obbPath == null);

        LoadMainMenuScene();
    }

    void LoadMainMenuScene()
    {
        SceneManager.LoadScene("Boot");
    }


}
