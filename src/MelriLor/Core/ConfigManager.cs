/*
 * Loads every ScriptableObject under Resources/Configs once, the first time Instance is read, and
 * keeps that list for the rest of the run. Both getters then scan the list by type, in the order
 * LoadAll returned it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// Holds the game's config assets, the ones shipped in Resources/Configs; a config is asked for by its type.
	/// </summary>
	public class ConfigManager
	{
		static ConfigManager s_instance;

		readonly List<ScriptableObject> m_configs;

		ConfigManager()
		{
			m_configs = new List<ScriptableObject>(Resources.LoadAll<ScriptableObject>("Configs"));
		}

		public static ConfigManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new ConfigManager();
				}
				return s_instance;
			}
		}

		public T GetConfig<T>() where T : ScriptableObject
		{
			for (int i = 0; i < m_configs.Count; i++)
			{
				// The as-cast also matches subclasses of T, so when two assets match, the first
				// one in the list wins; null when none matches.
				T config = m_configs[i] as T;
				if (config != null)
				{
					return config;
				}
			}
			return null;
		}

		public List<T> GetConfigs<T>() where T : ScriptableObject
		{
			var configs = new List<T>();
			for (int i = 0; i < m_configs.Count; i++)
			{
				T config = m_configs[i] as T;
				if (config != null)
				{
					configs.Add(config);
				}
			}
			return configs;
		}
	}
}
