/*
 * Each frame, pushes the public val field into the _RotationSpeed property of the material held by
 * a PPUIImage on the same object, fetching that material lazily until one exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterRingAnimationProxy : MonoBehaviour
{
  private Material m_targetMaterial;

  private int m_parameterID;
  public float val;
  
  void Start( )
  {
    // The property ID is looked up once and reused in every SetFloat call.
    m_parameterID = Shader.PropertyToID("_RotationSpeed");
  }
	
  void Update( )
  {
    if (m_targetMaterial == null)
    {
      PPUIImage ppImage = GetComponent<PPUIImage>();

      if (ppImage != null)
      {
        m_targetMaterial = ppImage.m_actualMaterial;
      }
    }

    if (m_targetMaterial == null)
    {
      return;
    }

    m_targetMaterial.SetFloat(m_parameterID, val);
  }
}
