/*
 * Keeps the master mixer's music and sound-effect volume parameters in step with settings stored
 * in PlayerSettingsStorage. Levels are stored as linear values, default 1.0, and converted to
 * decibels for the mixer, with -80 dB used as silence. Separate stored flags record whether each
 * channel is disabled. Start pushes the stored settings into the mixer. A temporary mute saves the
 * current levels so ResetTemporaryAudioMute can restore them.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MelriLor.Core.Singleton<AudioManager>
{
	private const float DB_ZERO = -80;
	private const float DB_ONE = 0;
	/// <summary>
	/// Each name serves both as the storage key for the linear level and as the exposed mixer
	/// parameter name.
	/// </summary>
	private const string s_AudioVolumeKey = "SFXVolume";
	private const string s_MusicVolumeKey = "MusicVolume";

	public AudioMixer MasterMixer;

	private float m_prevMusicLevel;
	private float m_prevAudioLevel;
	private bool m_tempMuted;
	#region Variables for user settings

	/// <summary>
	/// Saves the decibel form of the stored levels before silencing; the stored settings themselves
	/// are left unchanged.
	/// </summary>
	public void MuteAudioTemporary()
	{
		m_prevMusicLevel = this.LinearToDecibel(this.MusicLevel);
		m_prevAudioLevel = this.LinearToDecibel(this.AudioLevel);
		MasterMixer.SetFloat(s_MusicVolumeKey, DB_ZERO);
		MasterMixer.SetFloat(s_AudioVolumeKey, DB_ZERO);
		m_tempMuted = true;
	}

	/// <summary>
	/// Does nothing unless a temporary mute is active. A channel that was disabled in the meantime
	/// stays at -80 dB and does not get its saved level back.
	/// </summary>
	public void ResetTemporaryAudioMute()
	{
		if (m_tempMuted)
		{
			MasterMixer.SetFloat(s_MusicVolumeKey, this.MusicEnabled == true ? m_prevMusicLevel : DB_ZERO);
			MasterMixer.SetFloat(s_AudioVolumeKey, this.AudioEnabled == true ? m_prevAudioLevel : DB_ZERO);
			m_tempMuted = false;
		}
	}

	public bool MusicEnabled
	{
		get
		{
			// The stored flag means disabled, so the getter inverts it.
			return !PlayerSettingsStorage.GetBool(s_musicDisabledKey);
		}

		set
		{
			bool result = PlayerSettingsStorage.SetBool(s_musicDisabledKey, !value);
			MasterMixer.SetFloat(s_MusicVolumeKey, result == true ? DB_ZERO : this.LinearToDecibel(this.MusicLevel));
		}
	}

	public float MusicLevel
	{
		get
		{
			return PlayerSettingsStorage.GetFloat(s_MusicVolumeKey, 1.0f);
		}

		set
		{
			PlayerSettingsStorage.SetFloat(s_MusicVolumeKey, value);
			float dBValue = this.LinearToDecibel(value);
			MasterMixer.SetFloat(s_MusicVolumeKey, this.MusicEnabled == true ? dBValue : DB_ZERO);
		}
	}

	public bool AudioEnabled
	{
        get
        {
            bool a =!PlayerSettingsStorage.GetBool(s_audioDisabledKey);

			return a;
		}

		set
		{
            bool a = PlayerSettingsStorage.SetBool(s_audioDisabledKey, !value);
			MasterMixer.SetFloat(s_AudioVolumeKey, a == true ? DB_ZERO : this.LinearToDecibel(this.AudioLevel));
		}
	}

	public float AudioLevel
	{
		get
		{
			return PlayerSettingsStorage.GetFloat(s_AudioVolumeKey, 1.0f);
		}

		set
		{
			PlayerSettingsStorage.SetFloat(s_AudioVolumeKey, value);
			float dBValue = this.LinearToDecibel(value);
			MasterMixer.SetFloat(s_AudioVolumeKey, this.AudioEnabled == true ? dBValue : DB_ZERO);
		}
	}

	#endregion

	/// <summary>
	/// Write-only override: it silences music when set true or when music is disabled, without
	/// changing the stored level or flag.
	/// </summary>
	public bool MuteMusic
	{
		set
		{
			bool silenced = value || !MusicEnabled;
			MasterMixer.SetFloat(s_MusicVolumeKey, silenced == true ? DB_ZERO : this.LinearToDecibel(this.MusicLevel));
		}
	}

	/// <summary>
	/// Assigning each property to itself runs its setter, which pushes the stored values into the
	/// mixer at startup.
	/// </summary>
	void Start()
	{
		this.AudioLevel = this.AudioLevel;
		this.MusicLevel = this.MusicLevel;
		this.AudioEnabled = this.AudioEnabled;
		this.MusicEnabled = this.MusicEnabled;
	}

	/// <summary>
	/// Examples: 1.0 gives 0 dB, 0.5 about -6 dB and 0.1 gives -20 dB. Zero maps to -80 dB instead
	/// of negative infinity.
	/// </summary>
	private float LinearToDecibel(float linear)
	{
		float dB;

		if (linear != 0)
			dB = 20.0f * Mathf.Log10(linear);
		else
			dB = DB_ZERO;

		return dB;
	}

	private float DecibelToLinear(float dB)
	{
		float linear = Mathf.Pow(10.0f, dB / 20.0f);

		return linear;
	}

    static string s_audioDisabledKey = "p:d:audio";
    static string s_musicDisabledKey = "p:d:music";

}
