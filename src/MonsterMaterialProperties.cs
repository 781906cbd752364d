/*
 * Gives each enabled monster portrait its own stencil reference. It writes that value, together
 * with the compare mode and an optional normal map, into the material of the portrait sprite and
 * the material of the mask renderer.
 */
using UnityEngine;

public class MonsterMaterialProperties : MonoBehaviour {

	static readonly string m_normalMapParameter = "_BumpMap";
    static readonly string m_maskParameter = "_Stencil";
    static readonly string m_maskModeParameter = "_StencilCompOp";
    static readonly int m_maskOffset = 20;
    static int m_masks;

	[SerializeField] private GameObject m_portraitLocator;
	[SerializeField] private MeshRenderer m_maskRenderer;
    [SerializeField] private int m_mask;
    [SerializeField] private UnityEngine.Rendering.CompareFunction m_maskMode;

    private Material m_material;
    private Material m_maskMaterial;
	void Awake()
	{
		UpdateParameters();
	}

    private void OnEnable()
    {
        // A static counter cycles stencil values through 20..27 across all instances: the first
        // enable gets 20, the eighth gets 27 and the ninth gets 20 again.
        m_mask = m_maskOffset + (m_masks++ % 8);
        UpdateParameters();
    }

    void OnDestroy()
    {
        Destroy(m_material);
        Destroy(m_maskMaterial);
    }

	public void Apply(GameObject locator)
	{
		UpdateParameters();
	}

	void UpdateParameters()
	{
        // When the locator has no SpriteRenderer among its children, nothing is updated.
        SpriteRenderer sprite = m_portraitLocator.GetComponentInChildren<SpriteRenderer>();
        
		if (sprite)
		{

			var normalMap = sprite.GetComponent<SpriteNormalMap>();

            if (!m_material)
            {
                // Renderer.material returns a copy for each renderer, which is why both cached
                // materials are destroyed in OnDestroy.
                m_material = sprite.material;
            }

            if (!m_maskMaterial)
            {
                m_maskMaterial = m_maskRenderer.material;
            }

			if (normalMap)
			{
				m_material.SetTexture(m_normalMapParameter, normalMap.Texture);
			}

            if(m_maskMaterial)
            {
                m_maskMaterial.SetInt(m_maskParameter, m_mask);
            }

            m_material.SetInt(m_maskParameter, m_mask);
            m_material.SetInt(m_maskModeParameter, (int)m_maskMode);
		}
	}

    /// <summary>
    /// The editor's Reset takes the next value from the same shared counter that OnEnable uses.
    /// </summary>
    void Reset()
    {
        m_mask = m_maskOffset + (m_masks++ % 8);
    }

	void OnValidate()
	{
		UpdateParameters();
	}
}
