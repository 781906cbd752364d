/*
 * Draws an overflow piece at a board edge. SetElement picks the texture for the element from a
 * list indexed by the enum value and pushes it onto the renderable's material properties. It does
 * nothing when the renderable has no material properties component.
 */
using UnityEngine;
using System.Collections.Generic;


public class PowerGemLineOverflow : MonoBehaviour {
	[SerializeField]
	private GameObject m_renderable;

	[SerializeField]
	private string m_textureOverride;

	[SerializeField]
	private List<Texture> m_LineExplosionOverflowTextures = new List<Texture>();

	public void SetElement(Element.Type element) {
		Texture texture = m_LineExplosionOverflowTextures[(int)element];

		MaterialProperties props = m_renderable.GetComponent<MaterialProperties>();
		if (props != null) {
			MaterialProperties.MaterialProperty prop = new MaterialProperties.MaterialProperty(m_textureOverride, texture);
			props.AddProperty(prop);
			props.UpdateProperties();
		}
	}

}
