/*
 * On enable, sets the background to the monster-select background of the current city node, found
 * by the node's background id; if the loader, node or manifest entry is absent it changes nothing.
 */
using UnityEngine;

/// <summary>
/// Convenience for populating the background image base on nodes.
/// </summary>
public class CleanupRewardBackgroundImagePopulator : MonoBehaviour
{
	public SpriteResourceLoader Background;

	void OnEnable()
	{
		if (Background)
		{
            var currentNode = MelriLor.Core.Singleton<PlayerState>.Instance.Map.City.CurrentNode;
			if (currentNode != null)
            {
				var backgroundIdentifier = currentNode.BackgroundId;
				var manifest = BackgroundsManifest.GetBackgroundGraphicsByName(backgroundIdentifier);
				if (manifest != null)
				{
					Background.Resource = manifest.MonsterSelectBackground;
				}
			}
		}
	}
}
