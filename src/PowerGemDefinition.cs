/*
 * Serializable data pairing each element type with the graphics a power gem shows for it, with
 * lookups by element or element type.
 */
using System;
using UnityEngine;

[Serializable]
public class PowerGemElementGraphics
{
	public Element.Type Element;
	public GameObject Graphics;
	public Sprite Texture;
}

[Serializable]
public class PowerGemDefinition
{
	public string Identifier;
	public PowerGemElementGraphics[] ElementGraphics;
	public Block Block;

	public GameObject GetElementPrefab(Element element)
	{
		// Linear search returning the first entry whose Element matches, or null when none does;
		// the other two lookups work the same way.
		for (int i = 0; i < ElementGraphics.Length; ++i)
			if (ElementGraphics[i].Element == element.Identifier)
				return ElementGraphics[i].Graphics;

		return null;
	}

	public Sprite GetElementTexture(Element element)
	{
		for (int i = 0; i < ElementGraphics.Length; ++i)
			if (ElementGraphics[i].Element == element.Identifier)
				return ElementGraphics[i].Texture;

		return null;
	}

    public GameObject GetElementPrefab(Element.Type type)
    {
        for (int i = 0; i < ElementGraphics.Length; ++i)
            if (ElementGraphics[i].Element == type)
                return ElementGraphics[i].Graphics;

        return null;
    }
}
