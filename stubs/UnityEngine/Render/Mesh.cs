// Stand-in for UnityEngine.Mesh (Unity engine): keeps vertices, uvs, colours, normals, tangents and triangles;
// CombineMeshes joins them as Unity does; nothing is uploaded anywhere.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Mesh
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Color32[] m_colors = new Color32[0];
		readonly Dictionary<int, Vector4[]> m_uvs = new Dictionary<int, Vector4[]>();
		List<int[]> m_subMeshes = new List<int[]> { new int[0] };

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		}

		public int[] triangles
		{
			get { return m_subMeshes.SelectMany(t => t).ToArray(); }
			set { m_subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; }
		}

		public Vector2[] uv
		{
			get { return GetUV2(0); }
			set { m_uvs[0] = (value ?? new Vector2[0]).Select(ToVector4).ToArray(); }
		}

		public Vector2[] uv2
		{
			get { return GetUV2(1); }
			set { m_uvs[1] = (value ?? new Vector2[0]).Select(ToVector4).ToArray(); }
		}

		public int subMeshCount
		{
			get { return m_subMeshes.Count; }
			set
			{
				while (m_subMeshes.Count < value)
				{
					m_subMeshes.Add(new int[0]);
				}
				if (m_subMeshes.Count > value)
				{
					m_subMeshes.RemoveRange(value, m_subMeshes.Count - value);
				}
			}
		}

		Vector2[] GetUV2(int channel)
		{
			return m_uvs.TryGetValue(channel, out Vector4[] uvs) ? uvs.Select(v => new Vector2(v.x, v.y)).ToArray() : new Vector2[0];
		}

		static Vector4 ToVector4(Vector2 v)
		{
			return new Vector4(v.x, v.y, 0f, 0f);
		}

		internal Mesh Copy()
		{
			var copy = new Mesh { name = name, bounds = bounds, m_vertices = m_vertices, m_normals = m_normals, m_tangents = m_tangents, m_colors = m_colors, m_subMeshes = new List<int[]>(m_subMeshes) };
			foreach (KeyValuePair<int, Vector4[]> pair in m_uvs)
			{
				copy.m_uvs[pair.Key] = pair.Value;
			}
			return copy;
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_tangents = new Vector4[0];
			m_colors = new Color32[0];
			m_uvs.Clear();
			m_subMeshes = new List<int[]> { new int[0] };
		}

		public void MarkDynamic()
		{
		}

		public void UploadMeshData(bool markNoLongerReadable)
		{
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			m_vertices = inVertices.ToArray();
		}

		public void SetNormals(List<Vector3> inNormals)
		{
			m_normals = inNormals.ToArray();
		}

		public void SetTangents(List<Vector4> inTangents)
		{
			m_tangents = inTangents.ToArray();
		}

		public void SetColors(List<Color32> inColors)
		{
			m_colors = inColors.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			m_uvs[channel] = uvs.Select(ToVector4).ToArray();
		}

		public void SetUVs(int channel, List<Vector4> uvs)
		{
			m_uvs[channel] = uvs.ToArray();
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			subMeshCount = Mathf.Max(subMeshCount, submesh + 1);
			m_subMeshes[submesh] = triangles.ToArray();
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			var b = new Bounds();
			b.SetMinMax(
				new Vector3(m_vertices.Min(v => v.x), m_vertices.Min(v => v.y), m_vertices.Min(v => v.z)),
				new Vector3(m_vertices.Max(v => v.x), m_vertices.Max(v => v.y), m_vertices.Max(v => v.z)));
			bounds = b;
		}

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true)
		{
			var vertices = new List<Vector3>();
			var subMeshes = new List<int[]>();
			var uvs = new Dictionary<int, List<Vector4>>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null)
				{
					continue;
				}
				int offset = vertices.Count;
				Matrix4x4 m = c.transform;
				vertices.AddRange(c.mesh.m_vertices.Select(p => new Vector3(
					m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03,
					m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13,
					m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23)));
				foreach (KeyValuePair<int, Vector4[]> pair in c.mesh.m_uvs)
				{
					if (!uvs.TryGetValue(pair.Key, out List<Vector4> list))
					{
						uvs[pair.Key] = list = new List<Vector4>();
					}
					list.AddRange(Enumerable.Repeat(default(Vector4), offset - list.Count));
					list.AddRange(pair.Value);
				}
				subMeshes.AddRange(c.mesh.m_subMeshes.Select(t => t.Select(i => i + offset).ToArray()));
			}
			Clear();
			m_vertices = vertices.ToArray();
			foreach (KeyValuePair<int, List<Vector4>> pair in uvs)
			{
				m_uvs[pair.Key] = pair.Value.ToArray();
			}
			m_subMeshes = mergeSubMeshes ? new List<int[]> { subMeshes.SelectMany(t => t).ToArray() } : subMeshes;
			RecalculateBounds();
		}
	}
}
