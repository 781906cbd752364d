/*
 * Pushes a serialized list of shader texture parameters onto the attached MeshRenderer through a
 * MaterialPropertyBlock, leaving the shared material asset unedited. With ExecuteInEditMode,
 * OnEnable and OnValidate reapply the list in the editor as well as at runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
public class MaterialProperties : MonoBehaviour
{
    [SerializeField]
    private List<MaterialProperty> m_properties = new List<MaterialProperty>();
    
    private void OnEnable()
    {
        UpdateProperties();
    }

    /// <summary>
    /// Null entries are skipped; the texture is not applied until UpdateProperties runs.
    /// </summary>
    public void AddProperty(MaterialProperty property)
    {
        if (property != null)
        {
            m_properties.Add(property);
        }
    }

    public void UpdateProperties()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        // Reading the existing block first keeps values other code set on this renderer; entries
        // sharing a Parameter overwrite each other, so the later one wins.
        renderer.GetPropertyBlock(propertyBlock);

        for (int i = 0; i < m_properties.Count; i++)
        {
            MaterialProperty materialProperty = m_properties[i];
            propertyBlock.SetTexture(materialProperty.Parameter, materialProperty.Texture);
        }

        renderer.SetPropertyBlock(propertyBlock);
    }

    private void OnValidate()
    {
        UpdateProperties();
    }

    [Serializable]
    public class MaterialProperty
    {
        public string Parameter;
        public Texture Texture;
        
        public MaterialProperty(string p, Texture t)
        {
            Parameter = p;
            Texture = t;
        }
    }
}
