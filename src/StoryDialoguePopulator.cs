/*
 * Resolves the background and two speaker resources for a dialogue line, caching each by name and
 * preferring the asset bundle over the main manifest lookups. Populate resolves all three and
 * starts their Retain coroutines on the screen. It waits until every non-null resource reports
 * ResourceLoaded, hands them to the screen's loaders, and then calls Release on each.
 */
using MelriLor.FenbeLio.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoryDialoguePopulator
{
	AssetBundle m_assetBundle;

	public StoryDialoguePopulator(AssetBundle assetBundle)
	{
		m_assetBundle = assetBundle;
	}

	/// <summary>
	/// Caches whatever was resolved for each name, including a null returned by the fallback
	/// getter, so each name is looked up in the bundle or manifest at most once per populator.
	/// </summary>
	Dictionary<string, GameObjectResource> m_resourceCache = new Dictionary<string, GameObjectResource>();

	public GameObjectResource GetResource(string name, Func<string, GameObjectResource> mainResourceGetter)
	{
		GameObjectResource result = null;

		// A null or empty name returns null and is never cached.
		if (!string.IsNullOrEmpty(name) && !m_resourceCache.TryGetValue(name, out result))
		{
			if (m_assetBundle != null && m_assetBundle.Contains(name))
			{
				result = new ExternalGameObjectResource(name, m_assetBundle);
			}
			else
			{
				result = mainResourceGetter(name);
			}
			m_resourceCache[name] = result;
		}

		return result;
	}

	public IEnumerator Populate(StoryScreen screen, Definitions.DialogueDefinition definition)
	{
		var storyManifest = GameManifest.Instance.Story;

		var backgroundResource = GetResource(definition.Image, storyManifest.GetBackground);
		// When Left and Right name the same resource, the cache returns one object, so that object
		// gets two Retain calls and two Release calls.
		var leftCharacterResource = GetResource(definition.Left, storyManifest.GetSpeaker);
		var rightCharacterResource = GetResource(definition.Right, storyManifest.GetSpeaker);

		if (backgroundResource != null)
		{
			screen.StartCoroutine(backgroundResource.Retain());
		}

		if (leftCharacterResource != null)
		{
			screen.StartCoroutine(leftCharacterResource.Retain());
		}

		if (rightCharacterResource != null)
		{
			screen.StartCoroutine(rightCharacterResource.Retain());
		}

		yield return new WaitUntil(() => (backgroundResource == null || backgroundResource.ResourceLoaded) && (leftCharacterResource == null || leftCharacterResource.ResourceLoaded) && (rightCharacterResource == null || rightCharacterResource.ResourceLoaded));

		screen.Background.Resource = backgroundResource;
		screen.LeftResource.Resource = leftCharacterResource;
		screen.RightResource.Resource = rightCharacterResource;

		if (backgroundResource != null)
		{
			backgroundResource.Release();
		}

		if (leftCharacterResource != null)
		{
			leftCharacterResource.Release();
		}

		if (rightCharacterResource != null)
		{
			rightCharacterResource.Release();
		}
	}
}
