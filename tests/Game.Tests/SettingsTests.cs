using System.Reflection;
using MelriLor.Core.Storage;
using UnityEngine;
using UnityEngine.Audio;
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
		PlayerSettingsStorage.Flush();
		typeof(KeyValueStorage).GetField("s_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Engine.Reset();
	}

	static AudioManager MakeAudioManager(AudioMixer mixer)
	{
		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		audio.MasterMixer = mixer;
		Engine.RunFrames(1);
		return audio;
	}

	[Fact]
	public void MusicAndEffectsSettingsAreKeptAndAppliedToTheMixer()
	{
		Engine.Reset();
		AudioManager audio = MakeAudioManager(new AudioMixer());
		audio.MusicEnabled = true;
		audio.AudioEnabled = true;
		audio.AudioLevel = 0.1f;
		audio.MusicLevel = 0.5f;
		audio.MusicEnabled = false;

		Restart();
		AudioMixer mixer = new AudioMixer();
		audio = MakeAudioManager(mixer);

		Assert.False(audio.MusicEnabled);
		Assert.True(audio.AudioEnabled);
		Assert.Equal(0.5f, audio.MusicLevel);
		float db;
		Assert.True(mixer.GetFloat("MusicVolume", out db));
		Assert.Equal(-80f, db);
		Assert.True(mixer.GetFloat("SFXVolume", out db));
		Assert.Equal(-20f, db, 3);

		audio.MuteAudioTemporary();
		Assert.True(mixer.GetFloat("SFXVolume", out db));
		Assert.Equal(-80f, db);
		audio.ResetTemporaryAudioMute();
		Assert.True(mixer.GetFloat("SFXVolume", out db));
		Assert.Equal(-20f, db, 3);
		Assert.True(mixer.GetFloat("MusicVolume", out db));
		Assert.Equal(-80f, db);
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
			platform.Authenticate(success => signedIn = success);
			TestGame.RunUntil(() => signedIn.HasValue);
			Engine.RunFrames(5);

			Assert.False(signedIn.Value);
			Assert.Equal(CloudSaveManager.State.WaitingForAuth, cloud.CurrentState);
			Assert.False(cloud.HasConflict);
			Assert.Null(cloud.ServerProfile);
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
		settings[ScreenRecorderSettings.Moment.Gacha] = false;
		Assert.True(settings.Toggle(ScreenRecorderSettings.Moment.Gacha));

		Restart();
		go = new GameObject("ScreenRecorder");
		var manager = new ScreenRecorderManager(go.AddComponent<MelriLor.Social.ScreenRecorder>(), go.AddComponent<ScreenRecorderSettings>());
		Assert.True(manager.Settings[ScreenRecorderSettings.Moment.Gacha]);

		manager.StartRecording(ScreenRecorderSettings.Moment.Gacha);
		Assert.False(manager.HasStartedRecording(ScreenRecorderSettings.Moment.Gacha));
		Assert.False(manager.HasRecording(ScreenRecorderSettings.Moment.Gacha));
	}

	[Fact]
	public void AspectRatioScalingTakesTheFirstMatchingRule()
	{
		Engine.Reset();
		GameObject go = new GameObject("Scaled");
		go.SetActive(false);
		AspectRatioScaling scaling = go.AddComponent<AspectRatioScaling>();
		scaling.Rules = new[]
		{
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 1.2f, Scale = new Vector3(2f, 2f, 2f) },
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 0.5f, MaxAspectRatio = 0.6f, Scale = new Vector3(3f, 3f, 3f) },
			new AspectRatioScaling.ScalingRule { MinAspectRatio = 0f, MaxAspectRatio = 1f, Scale = new Vector3(4f, 4f, 4f) },
		};
		go.SetActive(true);

		Assert.Equal(new Vector3(3f, 3f, 3f), go.transform.localScale);
	}
}
