/*
 * Drives a settings window. Show fills the sound controls, account details, language and graphics
 * labels and build version from their managers, and the public On handlers, wired to UI events,
 * write changes back. While UpdateSoundUI pushes manager values into the controls, m_updating is
 * set so those writes do not come back as user changes. Facebook login, the credits display and
 * the graphics switch run as coroutines that wait on the login request, the window flow or a
 * confirmation popup. CloseSettings and the graphics switch both flush player settings and save
 * the quality profile.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using MM;
using MM.Online;
using MelriLor.FenbeLio.Services;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using UserModel = MelriLor.FenbeLio.User;


public class SettingsPopup : Window, IShowable
{
	#region Fields
	[Header("UI")]
	[SerializeField] Text m_authToken = null;
	[SerializeField] Text m_fenbelioId = null;
	[SerializeField] Text m_authType = null;
	[SerializeField] Text m_upgraded = null;
	[SerializeField] Text m_BuildVersion = null;
    [SerializeField] Text m_PayloadID = null;
	[SerializeField] UberButton m_facebookButton = null;
	[SerializeField] GameObject m_googleCloudButton = null;
	[SerializeField] GameObject m_manageSubscriptionsButton = null;
	[SerializeField] Text m_languageLabel = null;
	[SerializeField] Text m_GFXLabel = null;

	[Header("Sound")]
	[SerializeField] Slider m_SFXSlider = null;
	[SerializeField] Slider m_MusicSlider  = null;
	[SerializeField] Toggle m_SFXToggle = null;
	[SerializeField] Toggle m_MusicToggle = null;

	/// <summary>
	/// Set only while UpdateSoundUI writes to the toggles and sliders; the sound handlers return
	/// early while it is true, because setting isOn or a slider value from code raises their change
	/// events.
	/// </summary>
	bool m_updating = false;
	#endregion

	#region Public Methods

	public void OnFacebookLoginPressed()
	{
		StartCoroutine(AuthenticateUser());
	}

	public void CloseSettings()
	{
		WindowFlow.Trigger("Back");

		// Settings and the quality profile are written on every close, after the Back trigger,
		// rather than each time a control changes.
		PlayerSettingsStorage.Flush();
		DeviceQualityManager.Instance.DeviceQuality.SaveProfileQuality();
	}

	public void UpdateSoundUI()
	{
		m_updating = true;

		// Toggles are inverted against the manager: a toggle that is on means the channel is
		// muted, and its slider is interactable only while the channel is enabled.
		m_SFXToggle.isOn = !AudioManager.Instance.AudioEnabled;
		m_SFXSlider.interactable = AudioManager.Instance.AudioEnabled;
		m_SFXSlider.normalizedValue = AudioManager.Instance.AudioLevel;

		m_MusicToggle.isOn = !AudioManager.Instance.MusicEnabled;
		m_MusicSlider.interactable = AudioManager.Instance.MusicEnabled;
		m_MusicSlider.normalizedValue = AudioManager.Instance.MusicLevel;

		m_updating = false;
	}

	public void Show()
	{
		UpdateSoundUI();

		UpdateSocialUI();
		UpdateSubscriptionsUI();

		RefreshAccountDetails();

		Localization localization = Localization.Instance;

		Localization.LanguageDetails languageDetail = localization.GetLanguageDetail(localization.CurrentLanguage);
		m_languageLabel.text = localization.Translate(languageDetail.Title);

		DeviceQuality.QualitySetting quality = DeviceQualityManager.Instance.DeviceQuality.CurrentQualitySetting;
		// Only VeryLow is labelled low; every other setting, Low included, is labelled high,
		// matching the two-way switch in DoGraphicsSettingsCoroutine.
		string qualityString = Localization.Instance.Translate(quality == DeviceQuality.QualitySetting.VeryLow ? "GFX_LOW" : "GFX_HIGH");

		m_GFXLabel.UpdateParameters(qualityString);

        m_BuildVersion.text = string.Format ( "v {0}", ProjectConfig.Instance.BuildVersion );
        m_PayloadID.text = string.Format("Payload ID");
	}
	#endregion
	
	#region Private Methods

	private void UpdateSocialUI()
	{
		m_googleCloudButton.SetActive(true);
	}
	private void UpdateSubscriptionsUI()
	{
		m_manageSubscriptionsButton.SetActive(false);		
	}
	
	IEnumerator AuthenticateUser()
    {
        var authUserFacebook = FacebookAPI.ConnectToFacebook();

        // Yielding the request suspends the coroutine until it completes; IsSuccessful and
        // FullSyncRequired are read only after that.
        yield return authUserFacebook;

        if (authUserFacebook.IsSuccessful)
        {
            Log.DebugYellow("request.FullSyncRequired {0}", authUserFacebook.FullSyncRequired);

            //  If the new account logged into existing
            if (authUserFacebook.FullSyncRequired)
            {
                PrivateUserStateService privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
                // SyncFinished is the completion callback; the account details below are refreshed
                // right after starting the sync, without waiting for it to finish.
                privateUserState.Synchronise(SyncFinished, true);
            }

            RefreshAccountDetails();
        }
        else
        {
            // On failure the request is passed to the error popup and the coroutine waits until it
            // is dismissed; account details are not refreshed.
            yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(authUserFacebook);
        }
    }

	void SyncFinished(bool success, PrivateUserStateService.SyncState currentSyncState, Dictionary<string, object> localData,	Dictionary<string, object> serverData)
	{
		Log.DebugYellow("SyncFinished success {0}", success);

		if (success)
		{	//  Force player to go through load progress so they get credit for any bets
			FacebookRestore.ProfileHasBeenRestored = true;
			Singleton<WindowFlow>.Instance.Reset();
		}
	}
	
	void RefreshAccountDetails()
	{
		UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();

        UserModel userModel = userService.CurrentUser;

		// With no current user, the labels and Facebook button keep whatever they showed before.
		if (userModel != null)
        {
            // Both conditions must hold, so a user the service does not report as authenticated
            // gets isAnonymous false, which shows as upgraded and sets the logout button state.
            bool isAnonymous = userService.IsCurrentUserAuthenticated && userModel.IsAnonymous;

            m_authToken.text = string.Format("Token: {0}", userService.CurrentUser.PrimaryAuthService.Token);
            m_authType.text = string.Format("AuthType: {0}", userService.CurrentUser.PrimaryAuthService.Type);
            m_upgraded.text = string.Format("Upgraded: {0}", !isAnonymous);
			m_fenbelioId.SetText("FENBELIO_ID", userModel.FenbeLioID);
			
			m_facebookButton.ButtonState = isAnonymous ? ButtonType.Facebook : ButtonType.FacebookLogout;
        }
	}

	public void OnCreditsClicked()
	{
		StartCoroutine(ShowCredits());
	}

	IEnumerator ShowCredits()
	{
		// Hides this window's canvas only once the Credits state is active and shows it again
		// after that state exits, so this window stays hidden while the credits are on screen.
		State state = WindowFlow.Trigger("Credits");

		yield return new WaitUntil(()=> WindowFlow.ActiveState == state);

		m_canvas.enabled = false;

		yield return new WaitUntil(() => state.StateHasExited);

		m_canvas.enabled = true;
	}

	public void OnSFXClicked()
	{
		if (m_updating)
			return;

		// Same inverted rule as UpdateSoundUI; the slider is then reloaded from the manager's
		// stored level.
		AudioManager.Instance.AudioEnabled = !m_SFXToggle.isOn;
		m_SFXSlider.interactable = !m_SFXToggle.isOn;
		m_SFXSlider.normalizedValue = AudioManager.Instance.AudioLevel;
	}

	public void OnMusicClicked()
	{
		if (m_updating)
			return;

		AudioManager.Instance.MusicEnabled = !m_MusicToggle.isOn;
		m_MusicSlider.interactable = !m_MusicToggle.isOn;
		m_MusicSlider.normalizedValue = AudioManager.Instance.MusicLevel;
	}

	public void OnSFXSliderChanged()
	{
		if (m_updating)
			return;

		// normalizedValue lies in 0..1 whatever the slider's min and max are, and is stored as the
		// level unchanged.
		AudioManager.Instance.AudioLevel = m_SFXSlider.normalizedValue;
	}

	public void OnMusicSliderChanged()
	{
		if (m_updating)
			return;
		
		AudioManager.Instance.MusicLevel = m_MusicSlider.normalizedValue;
	}

	public void OnLanguageButtonClicked()
	{
	}

	public void OnGraphicsSettingsClicked()
	{
		StartCoroutine(DoGraphicsSettingsCoroutine());
	}

	public void OnManageSubscriptionsClicked()
	{
	}

	IEnumerator DoGraphicsSettingsCoroutine()
	{
		//  Confirm
		string description = Localization.Instance.Translate("GFX_POPUP_MSG");

		ErrorContext errorContext = new ErrorContext(	description,
														"RESTART_NOW",
														"CANCEL",
														ButtonType.CTP,
														ButtonType.Normal,
														"ARE_YOU_SURE");

		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(errorContext);

		// Only an explicit No cancels; any other result goes on to apply the switch.
		if (errorContext.Result == ErrorContext.Response.No)
		{
			yield break;
		}

		SceneSingleton<BootLoader>.Instance.ShowBlackScreen();

        DeviceQuality deviceQuality = DeviceQualityManager.Instance.DeviceQuality;

		//  Toggle high/low quality
        DeviceQuality.QualitySetting quality = deviceQuality.CurrentQualitySetting;

        DeviceQuality.QualitySetting bestQuality = deviceQuality.GetBestQualitySetting();

        //  Bottom out at low setting
		if (bestQuality == DeviceQuality.QualitySetting.VeryLow)
            bestQuality = DeviceQuality.QualitySetting.Low;

        // Alternates between VeryLow and the device's best setting, floored at Low: from VeryLow
        // with a best of VeryLow it moves to Low, and from any other setting it drops to VeryLow.
        quality = quality == DeviceQuality.QualitySetting.VeryLow ? bestQuality : DeviceQuality.QualitySetting.VeryLow;

		deviceQuality.ApplyQualitySetting(quality);

		// The applied quality is persisted with the other player settings before the window flow
		// is reset.
		PlayerSettingsStorage.Flush();
		DeviceQualityManager.Instance.DeviceQuality.SaveProfileQuality();

		// Reset window flow for the next boot loader shuffle
		Singleton<WindowFlow>.Instance.Reset();
	}

	public void OnTermsOfServiceClicked()
	{
		Application.OpenURL(Links.TermsOfService());
	}

	public void OnCustomerSupportClicked()
	{
		Support.LaunchCustomerSupport();
	}

	public void OnMoreGamesClicked()
	{
		string link = Links.MoreGames();
		Application.OpenURL(link);
	}

	public void OnCloudSaveClicked()
	{
		// An already signed-in platform user gets the cloud save UI at once; otherwise a loading
		// spinner stays up while the platform authenticates.
		if (Social.localUser.authenticated)
        {
            Singleton<PlatformServices>.Instance.CloudSaveManager.ShowUI();
        }
        else
		{
			GameObject loading = PopupManager.CreateLoadingSpinner(null);
			Singleton<PlatformServices>.Instance.Authenticate(delegate (bool success)
			{
				// The spinner is removed whichever way authentication ends, before the cloud save
				// UI or the sign-in error is shown.
				Destroy(loading);

				if (success)
				{
					Singleton<PlatformServices>.Instance.CloudSaveManager.ShowUI();
				}
				else
				{
                    string description = Localization.Instance.Translate("SOCIAL_SIGNIN_GOOGLEPLAY_CLOUDSAVES");

                    // One OK button with no second label; unlike the other error popups here, it
                    // is shown without waiting for a result.
                    ErrorContext errorContext = new ErrorContext(description, "OK", null, ButtonType.Normal, ButtonType.Normal, "ERROR");

                    SceneSingleton<ErrorPopup>.Instance.Show(errorContext);
				}
			});
		}
	}
	#endregion
}
