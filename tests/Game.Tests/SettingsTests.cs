/*
 * Checks that settings changed on the screens survive a restart, and how sharing, Facebook linking
 * and cloud saves behave without sign-in. Settings are written by the screens; Restart then
 * flushes them, clears the storage's in-memory values and resets the engine, so new components can
 * only read what was stored. Several tests confirm an ErrorPopup with UIOnClose(1), then wait
 * until the first BootLoader has been destroyed and a new one has loaded, which is how a reboot
 * within one process is detected. Helpers build just enough of each screen for the test: animators
 * on buttons, labels on popup buttons, a flow around the monster details screen, and text fields
 * for the conflict popup.
 */
using System.Collections.Generic;
using System.Reflection;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Game.Tests;
using Xunit;

/// <summary>
/// Settings that the player changes and that must be there after a restart, and the cloud save without sign-in.
/// </summary>
[Collection("Engine")]
public class SettingsTests
{
	static void Restart()
	{
		// Flushing first writes pending settings to storage; the static cache is then cleared
		// through reflection so the next read has to reload them, as after a real restart.
		PlayerSettingsStorage.Flush();
		typeof(KeyValueStorage).GetField("s_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Engine.Reset();
	}

	static AudioManager MakeAudioManager(AudioMixer mixer)
	{
		// Every caller passes a mixer, so volumes applied on start can be read back from it.
		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		audio.MasterMixer = mixer;
		// One engine frame runs before the manager is returned and read.
		Engine.RunFrames(1);
		return audio;
	}

	static void AnimateButtons(Component screen)
	{
		// Inactive children are included, so buttons in closed sections get an Animator as well.
		foreach (UberButton button in screen.GetComponentsInChildren<UberButton>(true))
		{
			button.gameObject.AddComponent<Animator>();
		}
	}

	static SettingsPopup OpenSettings()
	{
		SettingsPopup popup = TestGame.Make<SettingsPopup>();
		AnimateButtons(popup);
		// A fresh, empty flow machine is enough for the popup to show and close in these tests.
		popup.WindowFlow = ScriptableObject.CreateInstance<FlowMachine>();
		popup.gameObject.SetActive(true);
		popup.Show();
		return popup;
	}

	[Fact]
	public void SoundSettingsChangedOnTheSettingsScreenAreKeptAndAppliedToTheMixer()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			MelriLor.Core.Singleton<MelriLor.Core.DeviceQualityManager>.Instance.Initialise();
			// The mixer from this first manager is discarded; only the one made after the restart
			// is checked.
			MakeAudioManager(new AudioMixer());
			SettingsPopup popup = OpenSettings();
			Toggle musicMuted = TestGame.GetField<Toggle>(popup, "m_MusicToggle");
			Slider effects = TestGame.GetField<Slider>(popup, "m_SFXSlider");
			Assert.False(musicMuted.isOn);

			// The toggle value is set and then its handler is called directly, as the screen's
			// click would do.
			musicMuted.isOn = true;
			popup.OnMusicClicked();
			effects.normalizedValue = 0.1f;
			popup.OnSFXSliderChanged();
			popup.CloseSettings();

			Restart();
			AudioMixer mixer = new AudioMixer();
			AudioManager audio = MakeAudioManager(mixer);
			Assert.False(audio.MusicEnabled);
			Assert.True(audio.AudioEnabled);
			// The level is compared to 3 decimal places, since the slider's normalized value is a
			// float.
			Assert.Equal(0.1f, audio.AudioLevel, 3);
			float db;
			Assert.True(mixer.GetFloat("MusicVolume", out db));
			// Muted music is expected at -80 dB, not at the slider's level.
			Assert.Equal(-80f, db);
			Assert.True(mixer.GetFloat("SFXVolume", out db));
			// A level of 0.1 is expected as -20 dB, which equals 20 × log10(0.1).
			Assert.Equal(-20f, db, 3);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// "Restart now" on the graphics setting resets the flow: the Boot scene is unloaded and loaded again, and the
	/// game boots to the end a second time in the same process, with the new quality kept.
	/// </summary>
	[Fact]
	public void AGraphicsChangeOnTheSettingsScreenRebootsTheGame()
	{
		StandIn.Server.StandInServer server = TestGame.StartHost();
		try
		{
			BootLoader first = SceneSingleton<BootLoader>.Instance;
			MelriLor.Core.DeviceQuality quality = MelriLor.Core.Singleton<MelriLor.Core.DeviceQualityManager>.Instance.DeviceQuality;
			// The starting quality must not already be VeryLow, or the check after the reboot
			// would not show a change.
			Assert.NotEqual(MelriLor.Core.DeviceQuality.QualitySetting.VeryLow, quality.CurrentQualitySetting);
			MakeAudioManager(new AudioMixer());
			SettingsPopup popup = OpenSettings();
			ErrorPopup confirm = SceneSingleton<ErrorPopup>.Instance;

			popup.OnGraphicsSettingsClicked();
			TestGame.RunUntil(() => confirm.m_root.activeSelf);
			Assert.Equal(Localization.Instance.Translate("GFX_POPUP_MSG"), confirm.m_message.text);
			// UIOnClose(1) confirms "restart now"; the reboot follows from that answer.
			confirm.UIOnClose(1);
			TestGame.RunUntil(() => !first && SceneSingleton<BootLoader>.Exists && SceneSingleton<BootLoader>.Instance.IsLoaded);

			Assert.Equal(MelriLor.Core.DeviceQuality.QualitySetting.VeryLow, quality.CurrentQualitySetting);
			// Two login calls: one at the first boot and one during the reboot in the same
			// process.
			Assert.Equal(2, server.Calls.FindAll(c => c == "mm/user/login").Count);
			Assert.True(MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>().IsloggedIn);
		}
		finally
		{
			server.Stop();
		}
	}

	static ErrorPopup MakeErrorPopup()
	{
		ErrorPopup popup = TestGame.Make<ErrorPopup>();
		// The yes and no buttons each get a LocalizeText child to hold their label text.
		foreach (UberButton button in new[] { popup.m_buttonYes, popup.m_buttonNo })
		{
			new GameObject("label").AddComponent<LocalizeText>().transform.SetParent(button.transform, false);
		}
		AnimateButtons(popup);
		// The popup's root starts hidden, so a later activeSelf of true means some code showed it.
		popup.m_root.SetActive(false);
		popup.gameObject.SetActive(true);
		return popup;
	}

	/// <summary>
	/// Linking goes through the scene's Facebook sign-in service, which is never signed in: the guest account stays
	/// and nothing is shown.
	/// </summary>
	[Fact]
	public void LinkingFacebookFromTheSettingsScreenLeavesTheGuestAccount()
	{
		StandIn.Server.StandInServer server = TestGame.StartHost();
		try
		{
			MakeAudioManager(new AudioMixer());
			ErrorPopup error = SceneSingleton<ErrorPopup>.Instance;
			SettingsPopup popup = OpenSettings();
			UberButton facebook = TestGame.GetField<UberButton>(popup, "m_facebookButton");
			var users = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			long id = users.CurrentUser.FenbeLioID;
			Assert.Equal(ButtonType.Facebook, facebook.ButtonState);
			Assert.NotNull(MelriLor.FenbeLio.AppIntegration.AuthServiceManager.Instance.GetAuthService(MelriLor.FenbeLio.AuthType.Facebook));

			popup.OnFacebookLoginPressed();
			// Ten frames give the sign-in attempt time to answer; the account, the button state
			// and the server's calls must all stay unchanged.
			Engine.RunFrames(10);

			Assert.Empty(Engine.Exceptions);
			Assert.Equal(ButtonType.Facebook, facebook.ButtonState);
			Assert.Equal(id, users.CurrentUser.FenbeLioID);
			Assert.True(users.CurrentUser.IsAnonymous);
			// No upgrade call means the guest account was never linked on the server.
			Assert.DoesNotContain("user/v1/upgrade", server.Calls);
			Assert.False(FacebookRestore.ProfileHasBeenRestored);
			Assert.False(error.m_root.activeSelf);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void CloudSavesFromTheSettingsScreenAskToSignInToGooglePlay()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			MelriLor.Core.Singleton<MelriLor.Core.DeviceQualityManager>.Instance.Initialise();
			MakeAudioManager(new AudioMixer());
			PopupManager popups = new GameObject("PopupManager").AddComponent<PopupManager>();
			popups.LoadingSpinnerTemplate = new GameObject("Spinner");
			ErrorPopup error = MakeErrorPopup();
			SettingsPopup popup = OpenSettings();

			popup.OnCloudSaveClicked();
			Engine.RunFrames(1);

			Assert.Empty(Engine.Exceptions);
			// Every transform under the popup manager is the manager itself, so no loading spinner
			// is left behind once the sign-in prompt appears.
			Assert.All(popups.GetComponentsInChildren<Transform>(true), spinner => Assert.Same(popups.transform, spinner));
			Assert.True(error.m_root.activeSelf);
			Assert.Equal(Localization.Instance.Translate("SOCIAL_SIGNIN_GOOGLEPLAY_CLOUDSAVES"), error.m_message.text);
			// The cloud save manager is left waiting for authentication while the prompt is shown.
			Assert.Equal(CloudSaveManager.State.WaitingForAuth, MelriLor.Core.Singleton<PlatformServices>.Instance.CloudSaveManager.CurrentState);
		}
		finally
		{
			server.Stop();
		}
	}

	/// <summary>
	/// A monster share from the details screen and an invite each reach the invite view, which logs the share texts and
	/// the image: the monster card's PNG, the invite's picture. Offline, an invite says invites are not available.
	/// </summary>
	[Fact]
	public void SharingAMonsterOrAnInviteReachesTheInviteView()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		// Console output is captured because the invite view reports what it shares only through
		// the log; the writer is restored in finally.
		System.IO.TextWriter console = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		try
		{
			ErrorPopup error = MakeErrorPopup();
			SocialShareManager sharing = MelriLor.Core.Singleton<SocialShareManager>.Instance;

			UIMonsterDetails details = MonsterDetails(out WindowFlow flow);
			details.OnShareClicked();
			// The log line comes first; the flow returning to MonsterDetails shows that the share
			// state has ended.
			TestGame.RunUntil(() => log.ToString().Contains("GetSocial invite view"));
			TestGame.RunUntil(() => flow.ActiveState.Name == "MonsterDetails");
			Assert.False(error.m_root.activeSelf);
			Assert.False(sharing.IsInvite());
			Assert.False(SceneSingleton<RequestBlockerScreen>.Instance.IsShowing);
			// The expected image size is that of a 64 × 64 texture's PNG, matching the render
			// texture that MonsterDetails gives the card's camera.
			Assert.Contains("subject \"Look at my monster\", text \"Come and play: [APP_INVITE_URL]\", title \"Share\", image "
				+ new Texture2D(64, 64).EncodeToPNG().Length + " bytes", log.ToString());

			bool done = false;
			TestGame.Player.StartCoroutine(Share(sharing.DoShadowWarsInvite(), () => done = true));
			TestGame.RunUntil(() => done);
			Assert.False(error.m_root.activeSelf);
			Assert.True(sharing.IsInvite());
			// For an invite, the image is the size of the PNG file under streaming assets.
			long picture = new System.IO.FileInfo(Application.streamingAssetsPath + "/share_images/SWInviteShare.png").Length;
			Assert.Contains("subject \"Come and play\", text \"Come and play: [APP_INVITE_URL]\", title \"Invite\", image " + picture + " bytes", log.ToString());

			// With no network the invite shows the "not available" message; the share completes
			// only after that popup is closed.
			Application.internetReachability = NetworkReachability.NotReachable;
			done = false;
			TestGame.Player.StartCoroutine(Share(sharing.DoShadowWarsInvite(), () => done = true));
			TestGame.RunUntil(() => error.m_root.activeSelf);
			Assert.Equal(Localization.Instance.Translate("INVITES_NOT_AVAILABLE"), error.m_message.text);
			error.UIOnClose(1);
			TestGame.RunUntil(() => done);
		}
		finally
		{
			// Reachability and the console are restored even if an assertion fails, since later
			// engine tests share them.
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			System.Console.SetOut(console);
			server.Stop();
		}
	}

	/// <summary>
	/// A flow at "MonsterDetails", the details screen shown on the player's first monster, leading to "ShareScreenshot":
	/// the share scene holds the card popup with blank placeholders for its art and its render camera's texture.
	/// </summary>
	static UIMonsterDetails MonsterDetails(out WindowFlow flow)
	{
		// Builds a flow where MonsterDetails leads by the ShareScreenshot trigger into a
		// ShareScreenshot substate under it, and Back returns to MonsterDetails.
		FlowMachine machine = TestGame.Asset<FlowMachine>("Flow");
		State detailsState = TestGame.AddState(machine, "MonsterDetails", null);
		ShareScreenshotStateBehaviour shareScene = TestGame.Asset<ShareScreenshotStateBehaviour>("ShareScreenshot");
		TestGame.SetField(shareScene, "m_sceneName", "ShareScreenshot");
		TestGame.SetField(shareScene, "m_windowName", "SharingScreenshotCapture");
		State share = TestGame.AddState<SubState>(machine, "ShareScreenshot", shareScene);
		TestGame.SetField(share, "m_parent", detailsState);
		TestGame.AddTrigger(detailsState, TestGame.Asset<TriggerType<Definitions.MonsterDefinition>>("ShareScreenshot"), "ShareScreenshot");
		Trigger back = TestGame.Asset<Trigger>("Back");
		TestGame.AddTrigger(share, back, "MonsterDetails");
		// The Back trigger's name is set only after its transition is added.
		back.name = "Back";
		// When the ShareScreenshot scene loads, it is filled with a card window named as the share
		// state expects, whose render camera draws into a 64 × 64 texture.
		Engine.SceneContent["ShareScreenshot"] = scene => TestGame.Screen<SharingScreenshotCapture>(card =>
		{
			TestGame.SetField(card, "m_name", "SharingScreenshotCapture");
			TestGame.SetField(card, "m_window", card.gameObject);
			TestGame.GetField<Camera>(card, "m_shareRenderCamera").targetTexture = new RenderTexture(64, 64, 0);
		});
		flow = TestGame.StartFlow(machine, "MonsterDetails");
		UIMonsterDetails details = TestGame.Screen<UIMonsterDetails>(prefab =>
		{
			// The prefab's own active tab is removed and replaced by three tabs (Info, Skills,
			// Gems), each pointing back to this prefab; the first becomes the active one.
			UnityEngine.Object.DestroyImmediate(TestGame.GetField<UIMonsterDetailTab>(prefab, "m_activeTab").gameObject);
			foreach (UIMonsterDetailTab.TabDetail detail in new[] { UIMonsterDetailTab.TabDetail.Info, UIMonsterDetailTab.TabDetail.Skills, UIMonsterDetailTab.TabDetail.Gems })
			{
				UIMonsterDetailTab tab = TestGame.Make<UIMonsterDetailTab>();
				// Each new tab's own details object is destroyed, so the tab refers only to the
				// prefab built here.
				UnityEngine.Object.DestroyImmediate(TestGame.GetField<UIMonsterDetails>(tab, "m_monsterDetails").gameObject);
				TestGame.SetField(tab, "m_monsterDetails", prefab);
				tab.Tab = detail;
				tab.transform.SetParent(prefab.transform, false);
				tab.gameObject.SetActive(true);
				prefab.Tabs.Add(tab);
			}
			TestGame.SetField(prefab, "m_activeTab", prefab.Tabs[0]);
			// Two skill slots and an artefact panel are added to the prefab's skills section.
			prefab.Skills.ActiveSkills.AddRange(new[] { TestGame.Screen<UIMonsterSkill>(), TestGame.Screen<UIMonsterSkill>() });
			Game.Tests.MonsterTests.ArtefactPanel(prefab.Skills.Artefact);
		});
		details.WindowFlow = machine;
		Definitions.MonsterDefinition monster = TestGame.Player.Monsters[0];
		// The screen shows the player's first monster as the only entry in its list.
		details.Show(new UMonsterDetailsContext { Selected = monster, Monsters = new List<UIMonsterDetailsData> { Game.Tests.MonsterTests.Details(monster) } });
		return details;
	}

	/// <summary>
	/// Starts the share and runs the callback only after the share coroutine has ended.
	/// </summary>
	static System.Collections.IEnumerator Share(System.Collections.IEnumerator share, System.Action done)
	{
		yield return share;
		done();
	}

	static CloudConflictResolutionPopup.ProfileUI ProfileUI()
	{
		// The conflict popup writes each profile into these four text fields.
		return new CloudConflictResolutionPopup.ProfileUI
		{
			MasterLevelText = new GameObject("Level").AddComponent<Text>(),
			NumMonstersOwnedText = new GameObject("Monsters").AddComponent<Text>(),
			PremiumCurrencyText = new GameObject("Premium").AddComponent<Text>(),
			LastActiveText = new GameObject("LastActive").AddComponent<Text>(),
		};
	}

	/// <summary>
	/// A cloud save of another account: both profiles are fetched from the server, the conflict popup shows them, and
	/// "use server" confirmed logs that account in through a reboot to the end in the same process.
	/// </summary>
	[Fact]
	public void ChoosingTheServerProfileOfACloudConflictRebootsIntoThatAccount()
	{
		StandIn.Server.StandInServer server = TestGame.StartHost();
		try
		{
			var users = MelriLor.FenbeLio.CoreObjectManager.ServiceManager.GetService<MelriLor.FenbeLio.Services.UserService>();
			long local = users.CurrentUser.FenbeLioID;
			// The server account that the cloud save names, with level 7 so its profile can be
			// told apart from the local one.
			server.Users.Add(new StandIn.Server.StandInServer.User { Id = 5000, AuthType = "guid", AuthId = "phone", Token = "secret", Level = 7 });
			CloudSaveManager cloud = MelriLor.Core.Singleton<PlatformServices>.Instance.CloudSaveManager;
			// The save carries the credentials of user 5000, not those of the local guest account.
			var saved = new CloudSaveManager.Profile("{\"type\": \"guid\", \"id\": \"phone\", \"token\": \"secret\", \"pcubedid\": 5000}", null);

			// FetchProfiles is private and is called through reflection with the saved profile;
			// the other three arguments are null.
			TestGame.Run((System.Collections.IEnumerator)typeof(CloudSaveManager).GetMethod("FetchProfiles", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cloud, new object[] { saved, null, null, null }));
			TestGame.RunUntil(() => cloud.HasConflict);
			Assert.Equal(local, cloud.LocalProfile.FenbeLioID);
			// Three monsters are expected on the local account.
			Assert.Equal(3, cloud.LocalProfile.NumMonstersOwned);
			Assert.Equal(7, cloud.ServerProfile.MasterLevel);

			CloudConflictResolutionPopup popup = TestGame.Make<CloudConflictResolutionPopup>();
			popup.LocalProfile = ProfileUI();
			popup.ServerProfile = ProfileUI();
			popup.gameObject.SetActive(true);
			ErrorPopup confirm = SceneSingleton<ErrorPopup>.Instance;
			BootLoader first = SceneSingleton<BootLoader>.Instance;
			cloud.StartCoroutine(cloud.ShowConflictPopup());
			// The wait ends once the popup holds the same profile object as the saved one.
			TestGame.RunUntil(() => popup.ServerProfile.Profile == saved);
			Assert.Equal("7", popup.ServerProfile.MasterLevelText.text);
			popup.ChooseServer();
			TestGame.RunUntil(() => confirm.m_root.activeSelf);
			Assert.Equal(Localization.Instance.Translate("CLOUD_CONFLICT_CONFIRM_BODY"), confirm.m_message.text);
			// Confirming "use server" reboots the game, and the next login uses account 5000's
			// credentials.
			confirm.UIOnClose(1);
			TestGame.RunUntil(() => !first && SceneSingleton<BootLoader>.Exists && SceneSingleton<BootLoader>.Instance.IsLoaded);

			Assert.Equal(5000, users.CurrentUser.FenbeLioID);
			Assert.Equal(5000, TestGame.Player.Identifier);
			// After the reboot the conflict is gone, and both the backend user and the player
			// state are 5000.
			Assert.False(cloud.HasConflict);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void CloudSaveWaitsForASignInThatNeverComes()
	{
		StandIn.Server.StandInServer server = TestGame.Start();
		try
		{
			PlatformServices platform = MelriLor.Core.Singleton<PlatformServices>.Instance;
			CloudSaveManager cloud = platform.CloudSaveManager;
			bool? signedIn = null;
			// The callback reports the platform sign-in result; false is expected here.
			platform.Authenticate(success => signedIn = success);
			TestGame.RunUntil(() => signedIn.HasValue);
			// Five more frames show that nothing moves on after the failed sign-in.
			Engine.RunFrames(5);

			Assert.False(signedIn.Value);
			Assert.Equal(CloudSaveManager.State.WaitingForAuth, cloud.CurrentState);
			Assert.False(cloud.HasConflict);
			Assert.Null(cloud.ServerProfile);
			// The failed cloud sign-in leaves the game login in place.
			Assert.True(MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>().IsloggedIn);
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void ScreenRecorderSettingIsKeptAndNothingRecordsWithoutReplayKit()
	{
		Engine.Reset();
		GameObject go = new GameObject("ScreenRecorder");
		ScreenRecorderSettings settings = go.AddComponent<ScreenRecorderSettings>();
		// Gacha is switched off and then toggled; both toggles are expected to return true.
		settings[ScreenRecorderSettings.Moment.Gacha] = false;
		Assert.True(settings.Toggle(ScreenRecorderSettings.Moment.Gacha));
		Assert.True(settings.Toggle(ScreenRecorderSettings.Moment.CampaignBattle));

		Restart();
		go = new GameObject("ScreenRecorder");
		// Components made after the restart read Gacha as on, so the toggled value came from
		// storage.
		var manager = new ScreenRecorderManager(go.AddComponent<MelriLor.Social.ScreenRecorder>(), go.AddComponent<ScreenRecorderSettings>());
		Assert.True(manager.Settings[ScreenRecorderSettings.Moment.Gacha]);

		manager.StartRecording(ScreenRecorderSettings.Moment.Gacha);
		// Asking to record starts nothing and leaves no recording for that moment.
		Assert.False(manager.HasStartedRecording(ScreenRecorderSettings.Moment.Gacha));
		Assert.False(manager.HasRecording(ScreenRecorderSettings.Moment.Gacha));
	}

	[Fact]
	public void AspectRatioScalingTakesTheFirstMatchingRule()
	{
		Engine.Reset();
		GameObject go = new GameObject("Scaled");
		// The object stays inactive until the rules are in place, so scaling uses all three rules
		// on activation.
		go.SetActive(false);
		AspectRatioScaling scaling = go.AddComponent<AspectRatioScaling>();
		scaling.Rules = new[]
		{
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 1.2f, Scale = new Vector3(2f, 2f, 2f) },
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 0.5f, MaxAspectRatio = 0.6f, Scale = new Vector3(3f, 3f, 3f) },
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 0f, MaxAspectRatio = 1f, Scale = new Vector3(4f, 4f, 4f) },
		};
		go.SetActive(true);

		// Scale 3 is expected: the second rule's 0.5–0.6 range takes the engine's screen ratio,
		// and the third rule, whose 0–1 range would too, is never reached because the first match
		// wins.
		Assert.Equal(new Vector3(3f, 3f, 3f), go.transform.localScale);
	}
}
