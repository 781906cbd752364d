/*
 * Sets the icon loader to the manifest resource whose identifier matches the artefact definition's
 * identifier.
 */
using Definitions;
using UnityEngine;

public class UIArtefactFrame : MonoBehaviour
{
	public GameObjectResourceLoader Icon;

	public void Init(ArtefactDefinition artefactDefinition)
	{
		GameObjectResource icon = GameManifest.Instance.Artefacts.GetResourceByIdentifier(artefactDefinition.Identifier);
		Icon.Resource = icon;
	}
}
