/*
 * Static properties read from Unity, the runtime and the current culture, plus a device id that is
 * generated once and kept in PlayerPrefs.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// What the game knows about the app and the device it runs on; a value the device does not give reads
	/// as UnknownParamString.
	/// </summary>
	public static class Parameters
	{
		public const string UnknownParamString = "unknown";

		const string c_udidKey = "parameters:udid";

		public static string AppVersion
		{
			get { return string.IsNullOrEmpty(UnityEngine.Application.version) ? UnknownParamString : UnityEngine.Application.version; }
		}

		public static string AppVersionCode
		{
			// Comes from the ProjectConfig asset, or from an empty instance when the asset is
			// missing.
			get { return ProjectConfig.Instance.BuildNumber; }
		}

		public static string OS
		{
			get { return UnityEngine.Application.platform.ToString(); }
		}

		public static string OsVersion
		{
			get { return Environment.OSVersion.VersionString; }
		}

		public static string Language
		{
			get { return CultureInfo.CurrentCulture.TwoLetterISOLanguageName; }
		}

		public static string Locale
		{
			get
			{
				// The last dash-separated part is taken: en-GB gives GB, zh-Hans-CN gives CN, and
				// fr gives unknown.
				string[] parts = CultureInfo.CurrentCulture.Name.Split('-');
				return parts.Length > 1 ? parts[parts.Length - 1] : UnknownParamString;
			}
		}

		public static string DeviceName
		{
			get { return Environment.MachineName; }
		}

		public static string DeviceType
		{
			get { return UnityEngine.Application.isMobilePlatform ? "Handheld" : "Desktop"; }
		}

		public static string Carrier
		{
			get { return UnknownParamString; }
		}

		public static string UDID
		{
			get
			{
				string udid = PlayerPrefs.GetString(c_udidKey);
				if (string.IsNullOrEmpty(udid))
				{
					// Format N gives 32 hex digits with no dashes; the id is stored so that later
					// reads return it until PlayerPrefs is cleared.
					udid = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(c_udidKey, udid);
				}
				return udid;
			}
		}
	}
}
