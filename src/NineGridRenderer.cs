/*
 * Builds a nine-quad mesh in a 3x3 layout spanning −0.5 to 0.5 in x and y, and maps each quad to
 * one sprite's UV rectangle. The material's texture is taken from the first sprite. Awake builds
 * on the per-object mesh and material copies; OnValidate rebuilds on the shared mesh in the
 * editor. Dimensions reads and writes the _Dimensions shader vector on the material.
 */
using UnityEngine;
using System.Collections.Generic;

public class NineGridRenderer : MonoBehaviour
{
	public Sprite[] Image;

	public Vector4 Dimensions
	{
		get
		{
			return GetComponent<Renderer>().material.GetVector( m_dimensionsShaderIndex );
		}

		set
		{
			GetComponent<Renderer>().material.SetVector( m_dimensionsShaderIndex, value );
		}
	}

	private Vector4 m_currentDimensions;

	private Renderer m_renderer;

	private int m_dimensionsShaderIndex = -1;

	/// <summary>
	/// Quads are generated bottom row first, so this maps bottom-left quad 0 to Image[6] and the
	/// top row to Image[0..2]: Image is ordered from the top row down.
	/// </summary>
	int[] m_spriteIndices = new int[]{6,7,8,3,4,5,0,1,2};

	void Awake()
	{
		m_dimensionsShaderIndex = Shader.PropertyToID( "_Dimensions" );

		// Renderer.material and MeshFilter.mesh hand back per-object copies, so the runtime build
		// leaves the shared assets untouched.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Material material = GetComponent<Renderer>().material;

		CreateMesh( mesh, material );
	}

	void Start()
	{
		m_renderer = GetComponent<Renderer>();
	}

	void CreateMesh(Mesh mesh, Material material)
	{
		Vector4 dimensions = material.GetVector( m_dimensionsShaderIndex );

		// Only the first sprite's texture is bound, so the UVs of the other sprites address that
		// same texture.
		material.mainTexture = Image[0].texture;

		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		List<Vector2> uv = new List<Vector2>();
		List<Vector2> slices = new List<Vector2>();

		float third = 1.0f / 3.0f;

		for (int i = 0; i < 9; i += 1)
		{
			Sprite sprite = Image[m_spriteIndices[i]];
			int vertexIndex = i * 4;

			// Column is i%3 and row is i/3, counted from the bottom. Example: i=5 gives column 2,
			// row 1, so x0 ≈ 0.167 and y0 ≈ −0.167.
			float x0 = -0.5f + (i%3)*third;
			float y0 = -0.5f + ((int)i/3)*third;

			// GetOuterUV returns (xMin, yMin, xMax, yMax) in texture UV space; the UVs below pair
			// these with the corners in the same order as the vertices.
			Vector4 bounds = UnityEngine.Sprites.DataUtility.GetOuterUV( sprite );

			//Triangles
			triangles.Add(0 + vertexIndex);
			triangles.Add(1 + vertexIndex);
			triangles.Add(2 + vertexIndex);

			triangles.Add(0 + vertexIndex);
			triangles.Add(2 + vertexIndex);
			triangles.Add(3 + vertexIndex);

			//Verticies
			vertices.Add(new Vector3(x0, y0, 0.0f));//Bottom left
			vertices.Add(new Vector3(x0, y0 + third, 0.0f));//Top left
			vertices.Add(new Vector3(x0+third, y0+third, 0.0f));//Top right
			vertices.Add(new Vector3(x0+third, y0, 0.0f));//Bottom right

			//UV
			uv.Add(new Vector2( bounds.x, bounds.y ));
			uv.Add(new Vector2( bounds.x, bounds.w ));
			uv.Add(new Vector2( bounds.z, bounds.w ));
			uv.Add(new Vector2( bounds.z, bounds.y ));
		}

		mesh.vertices = vertices.ToArray();
		mesh.uv = uv.ToArray();
		mesh.uv2 = slices.ToArray();
		mesh.triangles = triangles.ToArray();
	}

	void OnValidate()
	{
		// In the editor this edits the shared mesh asset directly, and it is skipped while no
		// sprites are assigned.
		Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
		Material material = GetComponent<Renderer>().sharedMaterial;

		if( Image.Length == 0 )
			return;

		if( material.HasProperty( m_dimensionsShaderIndex ) )
		{
			CreateMesh( mesh, material );
		}
	}
}
