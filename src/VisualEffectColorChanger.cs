/*
 * Recolours a spawned effect to match an element. Every listed light takes the element's colour.
 * Every texture swap object gets the element's texture through its MaterialProperties component,
 * under the property name m_textureOverride.
 */
using System.Collections.Generic;
using UnityEngine;

public class VisualEffectColorChanger : MonoBehaviour
{
	[SerializeField]
	private List<Light> m_lights;
	
	[SerializeField]
	private List<GameObject> m_textureSwapObjects = new List<GameObject>();
	
	/// <summary>
	/// Indexed by the element identifier cast to int, so the list must follow that order and hold
	/// an entry for each element used.
	/// </summary>
	[SerializeField]
	private List<Texture> m_elementTextures = new List<Texture>();
	
	[SerializeField]
	private string m_textureOverride;

	public void ChangeColor(Element element)
	{
		for (int i = 0; i < m_lights.Count; ++i)
		{
			Light light = m_lights[i];
			light.color = element.Colour;
		}
		
		for (int i = 0; i < m_textureSwapObjects.Count; ++i)
		{
			// The texture is looked up only when there is at least one object, and each object
			// gets the same texture.
			Texture texture = m_elementTextures[(int)element.Identifier];
			GameObject obj = m_textureSwapObjects[i];
			UpdateMaterialProperty(texture, obj);
		}
	}
	
	private void UpdateMaterialProperty(Texture texture, GameObject gameObject)
	{
		MaterialProperties matProps = gameObject.GetComponent<MaterialProperties>();
		// An object without MaterialProperties is skipped.
		if (matProps != null)
		{
			MaterialProperties.MaterialProperty matProp = new MaterialProperties.MaterialProperty(m_textureOverride, texture);
			matProps.AddProperty(matProp);
			// Applies the added property at once, instead of waiting for a later update.
			matProps.UpdateProperties();
		}
	}
}
