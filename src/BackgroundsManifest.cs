/*
 * Resolves background graphics by name through a linear scan of the serialized m_Backgrounds
 * array, either on an instance or statically through GameManifest.Instance.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Manifests/Backgrounds")]
public class BackgroundsManifest : Manifest
{
	[SerializeField]
	BackgroundManifest[] m_Backgrounds;

	public BackgroundManifest.BackgroundGraphics GetBackgroundGraphics(string name)
	{
		for (int i = 0; i < m_Backgrounds.Length; ++i)
		{
			if (name == m_Backgrounds[i].Name)
			{
				return m_Backgrounds[i].Graphics;
			}
		}

		return null;
	}

	public static BackgroundManifest.BackgroundGraphics GetBackgroundGraphicsByName(string name)
	{
		// Without a GameManifest instance the static lookup returns null.
		if (GameManifest.Instance)
		{
			return GameManifest.Instance.Backgrounds.GetBackgroundGraphics(name);
		}

		return null;
	}
}
