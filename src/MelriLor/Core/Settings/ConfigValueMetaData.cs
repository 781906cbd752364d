using System;

namespace MelriLor.Core.Settings
{
	/// <summary>
	/// Names one choice of a debug setting: the label shown for it and the config key it stands for.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class ConfigValueMetaData : Attribute
	{
		public ConfigValueMetaData(string label, string configKey)
		{
			Label = label;
			ConfigKey = configKey;
		}

		public string Label { get; private set; }

		public string ConfigKey { get; private set; }
	}
}
