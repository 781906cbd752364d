using UnityEngine;

/// <summary>
/// Alliance heraldry decal mesh storage.
/// </summary>
public class AllianceMeshPopulator : MonoBehaviour 
{
	[SerializeField] private Mesh m_redMesh;
	[SerializeField] private Mesh m_greenMesh;
	[SerializeField] private Mesh m_blueMesh;
	[SerializeField] private Mesh m_yellowMesh;
	[SerializeField] private Mesh m_purpleMesh;
	[SerializeField] private MeshFilter m_meshFilter;

	/// <summary>
	/// Apply a mesh to the MeshFilter dependent on the passed
	/// in Element.Type
	/// </summary>
	public void SetElement(Element.Type elementType)
	{
		// If no MeshFilter is assigned, nothing happens.
		if (m_meshFilter)
		{
			Mesh loadedMesh = null;

			// Any element not listed here leaves loadedMesh null, which clears the mesh on the
			// filter.
			switch (elementType)
			{
				case(Element.Type.Fire):
					loadedMesh = m_redMesh;
					break;
				case(Element.Type.Earth):
					loadedMesh = m_greenMesh;
					break;
				case(Element.Type.Water):
					loadedMesh = m_blueMesh;
					break;
				case(Element.Type.Light):
					loadedMesh = m_yellowMesh;
					break;
				case(Element.Type.Dark):
					loadedMesh = m_purpleMesh;
					break;
			}

			m_meshFilter.mesh = loadedMesh;
		}
	}
}
