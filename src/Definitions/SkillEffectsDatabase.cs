/*
 * Maps skill identifiers to SkillEffect assets and exposes the database as a lazily loaded
 * singleton. Instance loads from Resources on first access and reuses the result afterwards.
 * GetEffect scans the configured effects and falls back to m_defaultEffect when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Definitions
{
	public class SkillEffectsDatabase : ScriptableObject
	{
		[SerializeField]
		private SkillEffect m_defaultEffect;
		
		[SerializeField]
		private List<SkillEffect> Effects = new List<SkillEffect>();
		
		private static SkillEffectsDatabase s_instance = null;
		public static SkillEffectsDatabase Instance
		{
			get
			{
				if (s_instance == null)
				{
					UnityEngine.Object[] assets = Resources.LoadAll("SkillEffectsDatabase");
					if (assets != null && assets.Length > 0)
					{
						// When several assets load, the last one in the array wins. If none load,
						// Instance stays null and the load is tried again on the next access.
						s_instance = (SkillEffectsDatabase)assets[assets.Length - 1];				
					}
				}
				return s_instance;
			}
		}
		
		public SkillEffect GetEffect(string identifier)
		{
			for (int i = 0; i < Effects.Count; ++i)
			{
				SkillEffect effect = Effects[i];
				// The first effect in list order that lists the identifier wins, so a later effect
				// with the same identifier is never returned.
				string name = effect.Identifiers.Find(x => x == identifier);
				if (!string.IsNullOrEmpty(name))
				{
					return effect;
				}
			}
			return m_defaultEffect;
		}
	}
}
