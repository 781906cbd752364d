/*
 * Applies a normal map to this object's SpriteRenderer through a MaterialPropertyBlock, under
 * shader property m_parameter (default "_BumpMap"). This runs on Awake, on OnEnable, on inspector
 * edits and on each assignment to Texture.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteNormalMap : MonoBehaviour
{
	#region Inspector variables

	[SerializeField]
	public Texture m_normalMap = null;
	[SerializeField]
	private string m_parameter = "_BumpMap";

	#endregion // Inspector variables


	#region Properties

	public Texture Texture
	{
		get { return m_normalMap; }
		set
		{
			m_normalMap = value;
			UpdateSpriteNormalMap();
		}
	}

	#endregion // Properties


	#region Unity lifecycle

	void Awake()
	{
		UpdateSpriteNormalMap();
	}

	void OnEnable()
	{
		UpdateSpriteNormalMap();
	}

	#endregion // Unity lifecycle


	private void UpdateSpriteNormalMap()
	{
		// A null texture leaves the block unchanged, so a previously set map stays in place.
		if (m_normalMap)
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			// Reading the existing block first keeps other per-renderer properties.
			spriteRenderer.GetPropertyBlock(properties);
			properties.SetTexture(m_parameter, m_normalMap);
			spriteRenderer.SetPropertyBlock(properties);
		}
	}

	void OnValidate()
	{
		UpdateSpriteNormalMap();
	}
}
