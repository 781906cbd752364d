/*
 * ScriptableObject holding the story definitions, each with a Start and an End dialogue list.
 * Instance is loaded from the game manifest on first access and then cached. Lookups scan the list
 * linearly, and PopulateLocalizationID gathers the localization id of every dialogue for the
 * caller.
 */
using System.Collections.Generic;
using UnityEngine;
using MelriLor;
using Definitions;

public class StoryDatabase : ScriptableObject
{

	[SerializeField]
	List<StoryDefinition> m_stories = new List<StoryDefinition>();

	static StoryDatabase s_instance = null;
	public static StoryDatabase Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = GameManifest.Instance.StoryDatabase.Asset;
			}
			return s_instance;
		}
	}
		
	public void Init(List<StoryDefinition> stories)
	{
		m_stories = stories;
	}

	public StoryDefinition GetStory(string identifier)
	{
		// Returns null when no story matches. If several stories share an identifier, the first
		// one in list order wins.
		return m_stories.Find(s => s.NodeIdentifier == identifier);
	}

	public string GetFirstCharacterInStory()
	{
		for (int i = 0; i < m_stories.Count; i++)
		{
			List<DialogueDefinition> dialogues = m_stories[i].Start;
			for (int j = 0; j < dialogues.Count; j++)
			{
				// Only the Start dialogues are searched, story by story in list order, and entries
				// with a null or empty Right value are skipped. Returns null if none qualifies.
				if (string.IsNullOrEmpty(dialogues[j].Right))
				{
					continue;
				}
				return dialogues[j].Right;
			}
		}
		return null;
	}

	public void PopulateLocalizationID(List<string> list)
	{
		for (int i = 0; i < m_stories.Count; i++)
		{
			List<DialogueDefinition> dialogues = m_stories[i].Start;
			for (int j = 0; j < dialogues.Count; j++)
			{
				// Appends without checking for duplicates, so an id used by several dialogues
				// appears once per use.
				list.Add(dialogues[j].LocalizationId);
			}

			dialogues = m_stories[i].End;
			for (int j = 0; j < dialogues.Count; j++)
			{
				list.Add(dialogues[j].LocalizationId);
			}
		}
	}
}

namespace Definitions
{
	[System.Serializable]
	public class DialogueDefinition
	{
		public int Index;
		public string Image;

		public string SpeakerLocalizationId;
		public string LocalizationId;

		public string Left = "red";
		public string Right = "green";

		/// <summary>Name of the character speaking</summary>
		public string LocalizedSpeakerName
		{
			get
			{
				// An empty id yields an empty name without calling the localizer.
				if (SpeakerLocalizationId.Length == 0)
				{
					return string.Empty;
				}
				return Localization.Instance.Translate(SpeakerLocalizationId);
			}
		}
	}

	[System.Serializable]
	public class StoryDefinition
	{
		public string NodeIdentifier;

		public List<DialogueDefinition> Start = new List<DialogueDefinition>();
		public List<DialogueDefinition> End = new List<DialogueDefinition>();
	}
}
