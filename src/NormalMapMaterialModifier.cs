/*
 * Supplies UI graphics with a pooled material copy that carries m_normalMap as _BumpMap. The
 * pooled material is taken on the first GetModifiedMaterial call and handed back to MaterialPool
 * on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.UI;

public class NormalMapMaterialModifier : MonoBehaviour, IMaterialModifier
{
	public Texture Texture
	{
		get
		{
			return m_normalMap;
		}
	}

	[SerializeField]
	public Texture m_normalMap;

	private Material m_material;

	private void OnDisable()
	{
		if (m_material != null)
		{
			MaterialPool.Release( m_material );
			m_material = null;
		}
	}

	public Material GetModifiedMaterial(Material material)
	{
		if (m_material == null)
			m_material = MaterialPool.Get( material.shader );

		// Properties are recopied on every call, so changes to the incoming material still reach
		// the copy before the normal map is set.
		m_material.CopyPropertiesFromMaterial( material );
		m_material.SetTexture( "_BumpMap", m_normalMap );
        return m_material;
	}	
}
