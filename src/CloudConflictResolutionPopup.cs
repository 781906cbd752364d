/*
 * Modal window that lets the player pick between a local and a server cloud save profile. A caller
 * yields on ShowModal, which fills both ProfileUI panels and waits until Closed turns true. The UI
 * buttons call ChooseLocal or ChooseServer, and each asks for confirmation through the shared
 * error popup. Only a confirmed answer records the choice and closes the window. Once ShowModal
 * ends, the caller reads ChosenProfile and the ChoseLocalProfile and ChoseServerProfile flags.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;

public class CloudConflictResolutionPopup : SceneSingleton<CloudConflictResolutionPopup>
{
	[Serializable]
	public class ProfileUI
	{
		public CloudSaveManager.Profile Profile { get; private set; }
		public Text MasterLevelText;
		public Text NumMonstersOwnedText;
		public Text PremiumCurrencyText;
		public Text LastActiveText;

		public void Set(CloudSaveManager.Profile profile)
		{
			Profile = profile;
			MasterLevelText.text = Profile.MasterLevel.ToString();
			NumMonstersOwnedText.text = Profile.NumMonstersOwned.ToString();
			PremiumCurrencyText.text = Profile.PremiumCurrency.ToString();
			// The "d" format prints the last active time as a short date in the current culture.
			LastActiveText.text = Profile.LastActive.ToString("d");
		}
	}

	public ProfileUI LocalProfile;
	public ProfileUI ServerProfile;

	[SerializeField]
	private GameObject m_windowRoot;
	[SerializeField]
	private GraphicRaycaster m_raycaster;

	public CloudSaveManager.Profile ChosenProfile { get; private set; }

	public bool ChoseLocalProfile { get; private set; }

	public bool ChoseServerProfile { get; private set; }

	private bool Closed { get; set; }

	public IEnumerator ShowModal(CloudSaveManager.Profile local, CloudSaveManager.Profile server)
	{
		// simply accept the local profile if server is new
		if (server.IsNewProfile)
		{
			// In this branch no window is shown and nothing is awaited, and ChoseServerProfile
			// keeps whatever value it held before.
			ChosenProfile = local;
			ChoseLocalProfile = true;
		}
		else
		{
			m_windowRoot.SetActive(true);
			m_raycaster.enabled = true;
			Closed = false;
			// Clears the result of any earlier call, so properties read after the wait reflect
			// only this choice.
			ChosenProfile = null;
			ChoseLocalProfile = false;
			ChoseServerProfile = false;
			LocalProfile.Set(local);
			ServerProfile.Set(server);

			// wait until the user makes their choice
			yield return new WaitUntil(() => Closed);
		}
	}

	public void ChooseLocal()
	{
		StartCoroutine(ChooseProfileConfirmation(() =>
		{
			ChosenProfile = LocalProfile.Profile;
			ChoseLocalProfile = true;
		}));
	}

	public void ChooseServer()
	{
		StartCoroutine(ChooseProfileConfirmation(() =>
		{
			ChosenProfile = ServerProfile.Profile;
			ChoseServerProfile = true;
		}));
	}

	private IEnumerator ChooseProfileConfirmation(Action onProfileConfirmed)
	{
		var body = Localization.Instance.Translate("CLOUD_CONFLICT_CONFIRM_BODY");
		var context = new ErrorContext(body, "YES", "BACK", yesType: ButtonType.Normal, noType: ButtonType.Normal, titleKey: "ARE_YOU_SURE");
		yield return SceneSingleton<ErrorPopup>.Instance.ShowAndWait(context);

		var result = context.Result;
		// Only Option1 records the choice and closes the window. Any other answer leaves the
		// window open with nothing chosen, so the player can pick again.
		if (result == ErrorContext.Option.Option1)
		{
			if (onProfileConfirmed != null)
			{
				onProfileConfirmed();
			}
			Close();
		}
	}

	private void Close()
	{
		m_windowRoot.SetActive(false);
		m_raycaster.enabled = false;
		Closed = true;
	}
}
