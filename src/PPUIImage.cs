/*
 * An Image whose material getter hands out its own copy of the assigned material, so changes on it
 * leave the shared original untouched; OnEnable makes that copy when none is held.
 */
using UnityEngine;
using UnityEngine.UI;

public class PPUIImage : Image
{
    public Material m_actualMaterial;

    protected override void OnEnable()
    {
        base.OnEnable();
        if (m_actualMaterial == null && material != null)
        {
            m_actualMaterial = new Material(material);
        }
    }

    public override Material material
    {
        get { return m_actualMaterial != null ? m_actualMaterial : base.material; }
        set
        {
            base.material = value;
            m_actualMaterial = value != null ? new Material(value) : null;
        }
    }
}
