using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// The graphics quality the player runs at: the device's best unless the player chose another, kept in
	/// PlayerPrefs.
	/// </summary>
	public class DeviceQuality
	{
		public enum QualitySetting
		{
			VeryLow,
			Low,
			Medium,
			High,
		}

		const string c_profileQualityKey = "device:quality";

		public QualitySetting CurrentQualitySetting { get; private set; }

		public DeviceQuality()
		{
			CurrentQualitySetting = (QualitySetting)PlayerPrefs.GetInt(c_profileQualityKey, (int)GetBestQualitySetting());
		}

		public QualitySetting GetBestQualitySetting()
		{
			return QualitySetting.High;
		}

		public void ApplyQualitySetting(QualitySetting quality)
		{
			CurrentQualitySetting = quality;
		}

		public void SaveProfileQuality()
		{
			PlayerPrefs.SetInt(c_profileQualityKey, (int)CurrentQualitySetting);
		}
	}
}
