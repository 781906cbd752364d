/*
 * Maps artefact names to their icon prefab and sprite resources. Both lookups return the first
 * entry in Resources whose Name matches exactly, or null when none does.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtefactsManifest : Manifest
{
	[System.Serializable]
	public class ArtefactResource
	{
		public string Name;
		public GameObjectResource Icon;
		public SpriteResource Sprite;
	}
	
	public List<ArtefactResource> Resources;

	public GameObjectResource GetResourceByIdentifier(string artefactIdentifier)
	{
		// Find returns the first match, so a later entry with the same Name is never reached.
		var resource = Resources.Find(r => r.Name == artefactIdentifier);
		if (resource != null)
		{
			return resource.Icon;
		}

		return null;
	}

	public SpriteResource GetSpriteResourceByIdentifier(string artefactIdentifier)
	{
		var resource = Resources.Find(r => r.Name == artefactIdentifier);
		if (resource != null)
		{
			return resource.Sprite;
		}
		
		return null;
	}
}
