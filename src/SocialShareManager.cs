/*
 * Sets up the GetSocial SDK, with Facebook and Facebook Messenger invite plugins, once the network
 * is online. It offers two share coroutines: an app invite using a bundled image file, and a
 * monster details share using a rendered texture. Both first run the Android storage permission
 * flow, which sets m_androidPermissionGiven. DoShare then either shows an error popup when sharing
 * is unavailable or opens a smart invite view with the image bytes. m_isInvite records which kind
 * of share was last started.
 */
using GetSocialSdk.Core;
using MelriLor.Core;
using System.Collections;
using System;
using UnityEngine;
using MM;
using MelriLor;

public class SocialShareManager : Singleton<SocialShareManager>
{
    public GetSocial getSocial;
    private bool m_getSocialInitialised = false;
    private bool m_isInvite = false;

    private bool m_androidPermissionGiven = false;

    void Awake()
    {
        // Retrying on every network change covers starting offline; the direct call covers already
        // being online.
        NetworkState.NetworkStateChanged += OnNetworkStateChanged;
        InitialiseGetSocial();
    }

    public bool IsInvite()
    {
        return m_isInvite;
    }

    private void OnNetworkStateChanged(NetworkState.Status status)
    {
        InitialiseGetSocial();
    }

    private void InitialiseGetSocial()
    {
        MM.Log.DebugBlue("Started Initialising GetSocial");

        // A failed init leaves the flag false, so the next network change tries again.
        if (NetworkState.CurrentState == NetworkState.Status.Online &&
            !m_getSocialInitialised)
        {
            getSocial = GetSocial.Instance;
            getSocial.RegisterPlugin("facebook", new FacebookInvitePlugin());
            getSocial.RegisterPlugin("facebookmessenger", new FacebookMessengerInvitePlugin());
            getSocial.Init(() => { GetSocialInitSuccessful(); }, () => { GetSocialInitFailed(); });
        }

        MM.Log.DebugBlue("Finished Initialising GetSocial");
    }

    private void OnUserPerformedGetSocialAction(GetSocial.UserPerformedAction action, Action<bool> finalize)
    {
		// Lets every user action go ahead.
		finalize (true);
    }

    void GetSocialInitSuccessful()
    {
        m_getSocialInitialised = true;
        getSocial.SetOnUserPerformedActionListener(OnUserPerformedGetSocialAction);
        MelriLor.Core.Log.Debug("GetSocial initialization SUCCESS.");
    }

    void GetSocialInitFailed()
    {
        MelriLor.Core.Log.Debug("GetSocial initialization FAILED");
    }

    bool CheckGetSocialAvailable()
    {
        // Needs a connection, a successful init and at least one supported invite provider.
        return (NetworkState.CurrentState == NetworkState.Status.Online) &&
               m_getSocialInitialised &&
               getSocial.GetSupportedInviteProviders().Length > 0;
    }

    /// <summary>
    /// Copies the render texture into a new RGB24 texture without mipmaps. ReadPixels reads from
    /// RenderTexture.active, so active is swapped in and then restored. The caller owns the result
    /// and must destroy it.
    /// </summary>
    Texture2D RenderTextureToTexture2D(RenderTexture renderTexture)
    {
        Texture2D texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;

        texture.ReadPixels(new Rect(0.0f, 0.0f, renderTexture.width, renderTexture.height), 0, 0);

        RenderTexture.active = previous;

        return texture;
    }

    IEnumerator DoShare(Texture2D texture, string subject, string message, string title)
    {
        if (!CheckGetSocialAvailable())
        {
            var errorContext = new ErrorContext(Singleton<Localization>.Instance.Translate("INVITES_NOT_AVAILABLE"),
                                                           "OK",
                                                           null,
                                                           ButtonType.CTP,
                                                           ButtonType.Normal,
                                                           "INVITES_NOT_AVAILABLE_TITLE");
            SceneSingleton<ErrorPopup>.Instance.Show(errorContext);
			// Waits until the player answers the popup, then ends without sharing.
			yield return new WaitWhile(() => errorContext.Result == ErrorContext.Response.Unknown);
			yield break;
        }

		byte[] textureBytes = null;
		// With no texture, a null image is passed to the invite view.
		if ( texture != null )
        {
            textureBytes = texture.EncodeToPNG();
		}

		getSocial.CreateSmartInviteView()
				 .SetSubject(subject)
				 .SetText(message)
				 .SetTitle(title)
				 .SetImage(textureBytes)
				 .Show();
	}

	IEnumerator DoShare(string textureURL, string subject, string message, string title)
    {
        if (!CheckGetSocialAvailable())
        {
			var errorContext = new ErrorContext(Singleton<Localization>.Instance.Translate("INVITES_NOT_AVAILABLE"),
														   "OK",
														   null,
														   ButtonType.CTP,
														   ButtonType.Normal,
														   "INVITES_NOT_AVAILABLE_TITLE");
			SceneSingleton<ErrorPopup>.Instance.Show(errorContext);
			yield return new WaitWhile(() => errorContext.Result == ErrorContext.Response.Unknown);
			yield break;
		}

        textureURL = textureURL.Contains("://") ? textureURL : "file://" + textureURL;

		WWW www = new WWW(textureURL);
        yield return www;

        byte[] textureBytes = www.bytes;

		getSocial.CreateSmartInviteView()
                 .SetSubject(subject)
                 .SetText(message)
                 .SetTitle(title)
                 .SetImage(textureBytes)
                 .Show();
    }

    public IEnumerator DoShadowWarsInvite()
    {
		yield return AndroidPermissionCheck();
        if (!m_androidPermissionGiven)
        {
            yield break;
        }

        string subject = Singleton<Localization>.Instance.Translate("SHARE_INVITE_TITLE");
        string message = Singleton<Localization>.Instance.TranslateWithParameter("SHARE_INVITE_BODY", "[APP_INVITE_URL]");
        string title = Singleton<Localization>.Instance.Translate("INVITE");

        // Set before sharing so IsInvite reports the kind of share in progress.
        m_isInvite = true;
        yield return DoShare(Application.streamingAssetsPath + "/share_images/SWInviteShare.png", subject, message, title);
        
    }

    public IEnumerator DoMonsterDetailsShare(RenderTexture texture, string monsterName)
    {
     	yield return AndroidPermissionCheck();
        if (!m_androidPermissionGiven)
        {
            yield break;
        }

        // Created here and destroyed after DoShare finishes, including when DoShare ends on the
        // error branch.
        Texture2D monsterCardTex = RenderTextureToTexture2D(texture);

        string subject = Singleton<Localization>.Instance.Translate("SHARE_MONSTER_TITLE");
        string message = Singleton<Localization>.Instance.TranslateWithParameter("SHARE_INVITE_BODY", "[APP_INVITE_URL]", monsterName);
        string title = Singleton<Localization>.Instance.Translate("SHARE");

        m_isInvite = false;
        yield return DoShare(monsterCardTex, subject, message, title);

        Destroy(monsterCardTex);
    }

    /// <summary>
    /// Sets m_androidPermissionGiven only when storage write access is already allowed or ends up
    /// allowed. If no rationale is due, the system prompt is tried once. A refusal with a rationale
    /// now due leads to the explanation loop; a refusal without one leads to the Settings loop.
    /// Cancelling any popup ends with the flag false.
    /// </summary>
    private IEnumerator AndroidPermissionCheck()
    {
        // Reset first, so every early exit below leaves the flag false.
        m_androidPermissionGiven = false;
        PermissionsManager permissionManager = Singleton<PermissionsManager>.Instance;
        if (!permissionManager.IsPermissionAllowed(PermissionsManager.Permission.WriteExternalStorage))
        {
            // When no rationale should be shown, the system prompt is tried once first; if it is still
            // refused without a rationale, the request is treated as permanently denied and only
            // Settings can grant it.
            var denied = !permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.WriteExternalStorage);

            if (denied)
            {
                bool firstResponse = false;
                permissionManager.RequestPermissions((bool b) => { denied = !b; firstResponse = true; }, PermissionsManager.Permission.WriteExternalStorage);
                // Polled each frame until the permission callback sets the flag.
                yield return new WaitUntil(() => { return firstResponse; });

                if (!denied)
                {
                    m_androidPermissionGiven = true;
                    yield break;
                }

                // After a refusal, a rationale being due means the system will still prompt;
                // otherwise only Settings can grant access.
                denied = !permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.WriteExternalStorage);
            }

            if (!denied)
            {
                do
                {
                    string description = Singleton<Localization>.Instance.Translate("ANDROID_PERMISSION_SHARE_DESC");

                    var errorContext = new ErrorContext(description,
                                                           "OK",
                                                           "CANCEL",
                                                           ButtonType.CTP,
                                                           ButtonType.Normal,
                                                           "ANDROID_PERMISSION_TITLE");
                    yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(errorContext);

                    // No is the CANCEL button.
                    if (errorContext.Result == ErrorContext.Response.No)
                    {
                        //player doesnt want to be bothered
                        yield break;
                    }
                    else
                    {
                        //actually prompt for permission
                        bool userResponeded = false;
                        permissionManager.RequestPermissions((bool b) => { denied = !b; userResponeded = true; }, PermissionsManager.Permission.WriteExternalStorage);

                        // wait until the user has responded to the android dialog.
                        yield return new WaitUntil(() => { return userResponeded; });
                    }
                }
                while(denied && permissionManager.ShouldShowRequestPermissionRationale(PermissionsManager.Permission.WriteExternalStorage));
            }

            // Reached when access is still refused and the system will no longer prompt.
            if (denied)
            {
                do
                {
                    string description = Singleton<Localization>.Instance.Translate("ANDROID_PERMISSION_GO_SETTINGS_SHARE_DESC");

                    var errorContext = new ErrorContext(description,
                                                           "ANDROID_GO_SETTINGS",
                                                           "CANCEL",
                                                           ButtonType.CTP,
                                                           ButtonType.Normal,
                                                           "ANDROID_PERMISSION_TITLE");
                    yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(errorContext);

                    if (errorContext.Result == ErrorContext.Response.No)
                    {
                        yield break;
                    }

                    permissionManager.SendUserToSettings();

                    // Short pause before checking the permission again; the popup repeats until
                    // access is allowed or cancelled.
                    yield return new WaitForSeconds(0.5f);
                }
                while(!permissionManager.IsPermissionAllowed(PermissionsManager.Permission.WriteExternalStorage));
            }
        }

        // Reached when access was already allowed or one of the flows above granted it.
        m_androidPermissionGiven = true;
    }
}
