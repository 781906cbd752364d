using System;
using UnityEngine;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// Where the backend is. ServerURL is taken from the setting FENBELIO_SERVER_URL (else MM_SERVER_URL) when that is set.
	/// </summary>
	[Serializable]
	public class ConnectionConfig : ScriptableObject
	{
		public const string c_serverUrlSetting = "FENBELIO_SERVER_URL";
		public const string c_mmServerUrlSetting = "MM_SERVER_URL";

		/// <summary>
		/// Secrets are stored as bytes so they do not show as text in the asset.
		/// </summary>
		[Serializable]
		public class SpecialByteArray
		{
			public byte[] Bytes = new byte[0];
		}

		public string ServerURL;

		public static string SettingOr(string setting, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(setting);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		public string BackendURL
		{
			get { return SettingOr(c_serverUrlSetting, SettingOr(c_mmServerUrlSetting, this.ServerURL)); }
		}
	}
}
