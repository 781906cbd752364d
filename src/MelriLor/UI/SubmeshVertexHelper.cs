/*
 * Builds a multi-submesh mesh on the CPU. Parallel lists hold the vertex attributes, and each
 * submesh has its own list of triangle indices. Callers set the submesh count (through Clear or
 * SetSubmeshCount), add vertices and triangles, and then call FillMesh to copy everything into a
 * Unity Mesh. All lists are rented from ListPool, so Dispose returns them and the instance cannot
 * be used afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MelriLor.UI
{
	public class SubmeshVertexHelper : IDisposable
	{
        /// <summary>
        /// All six attribute lists grow together through AddVert, so the same index refers to the
        /// same vertex in each.
        /// </summary>
        private List<Vector3> m_positions = ListPool<Vector3>.Get();
        private List<Color32> m_colors = ListPool<Color32>.Get();
        private List<Vector2> m_uv0S = ListPool<Vector2>.Get();
        private List<Vector2> m_uv1S = ListPool<Vector2>.Get();
        private List<Vector3> m_normals = ListPool<Vector3>.Get();
        private List<Vector4> m_tangents = ListPool<Vector4>.Get();
        /// <summary>
        /// The outer list is allocated normally. Only the per-submesh index lists inside it come
        /// from the pool.
        /// </summary>
        private List<List<int>> m_subIndices = new List<List<int>>();
        
        public SubmeshVertexHelper()
        {
        }
        
        public int currentVertCount { get { return m_positions.Count; } }

		/// <summary>
		/// A count of 0 returns every index list to the pool. Any other count resizes to that many
		/// submeshes and empties each one.
		/// </summary>
		public void Clear(int submeshCount = 0)
        {
            m_positions.Clear();
            m_colors.Clear();
            m_uv0S.Clear();
            m_uv1S.Clear();
            m_normals.Clear();
            m_tangents.Clear();
            if (submeshCount == 0)
            {
                for (int i = 0, size = m_subIndices.Count; i < size; ++i)
                {
                    ListPool<int>.Release(m_subIndices[i]);
                }

                m_subIndices.Clear();
            }
            else
            {
                SetSubmeshCount(submeshCount);
            }
        }
        
        #region IDisposable implementation

        /// <summary>
        /// Afterwards the attribute lists are null, so any further vertex call on this instance
        /// throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            ListPool<Vector3>.Release(m_positions);
            ListPool<Color32>.Release(m_colors);
            ListPool<Vector2>.Release(m_uv0S);
            ListPool<Vector2>.Release(m_uv1S);
            ListPool<Vector3>.Release(m_normals);
            ListPool<Vector4>.Release(m_tangents);
            for (int i = 0, size = m_subIndices.Count; i < size; ++i)
            {
                ListPool<int>.Release(m_subIndices[i]);
            }

            m_positions = null;
            m_colors = null;
            m_uv0S = null;
            m_uv1S = null;
            m_normals = null;
            m_tangents = null;
            m_subIndices.Clear();
        }
        #endregion

        /// <summary>
        /// i must be below currentVertCount, because every attribute list is indexed directly.
        /// </summary>
        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_positions[i];
            vertex.color = m_colors[i];
            vertex.uv0 = m_uv0S[i];
            vertex.uv1 = m_uv1S[i];
            vertex.normal = m_normals[i];
            vertex.tangent = m_tangents[i];
        }

        /// <summary>
        /// This overwrites an existing vertex and never appends one, so i must already exist.
        /// </summary>
        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_positions[i] = vertex.position;
            m_colors[i] = vertex.color;
            m_uv0S[i] = vertex.uv0;
            m_uv1S[i] = vertex.uv1;
            m_normals[i] = vertex.normal;
            m_tangents[i] = vertex.tangent;
        }

        /// <summary>
        /// Shrinking releases lists from the end and growing rents new ones. Every list that is
        /// kept is then emptied, so going from 3 to 1 releases indices 2 and 1 and clears index 0.
        /// </summary>
        public void SetSubmeshCount(int count)
        {
            int size = m_subIndices.Count;
            if (size > count)
            {
                while (size > count)
                {
                    --size;
                    ListPool<int>.Release(m_subIndices[size]);
                    m_subIndices.RemoveAt(size);
                }
            }
            else
            {
                for (; size < count; ++size)
                {
                    m_subIndices.Add(ListPool<int>.Get());
                }
            }

            for (int i = 0; i < count; ++i)
            {
                m_subIndices[i].Clear();
            }
        }

        public void AddVert(
            Vector3 position
            , Color32 color
            , Vector2 uv0
            , Vector2 uv1
            , Vector3 normal
            , Vector4 tangent
        )
        {
            m_positions.Add(position);
            m_colors.Add(color);
            m_uv0S.Add(uv0);
            m_uv1S.Add(uv1);
            m_normals.Add(normal);
            m_tangents.Add(tangent);
        }

        /// <summary>
        /// These defaults are used by the short AddVert: the normal faces -Z (Vector3.back), the
        /// tangent is (1,0,0,-1), and uv1 is zero.
        /// </summary>
        private static readonly Vector4 s_defaultTangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
        private static readonly Vector3 s_defaultNormal = Vector3.back;
        public void AddVert(
            Vector3 position
            , Color32 color
            , Vector2 uv0
        )
        {
            AddVert(position, color, uv0, Vector2.zero, s_defaultNormal, s_defaultTangent);
        }

        public void AddVert(UIVertex v)
        {
            AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent);
        }

        /// <summary>
        /// subMesh must be below the current submesh count. The indices are absolute vertex
        /// positions in the shared vertex lists.
        /// </summary>
        public void AddTriangle(int idx0, int idx1, int idx2, int subMesh)
        {
            List<int> indices = m_subIndices[subMesh];
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        /// <summary>
        /// Appends the first four entries of verts and splits them into triangles (0,1,2) and
        /// (2,3,0) relative to startIdx. With 8 existing vertices that gives 8,9,10 and 10,11,8.
        /// </summary>
        public void AddUIVertexQuad(UIVertex[] verts, int subMesh)
        {
            int startIdx = currentVertCount;
            for (int i = 0; i < 4; ++i)
            {
                AddVert(
                    verts[i].position
                    , verts[i].color
                    , verts[i].uv0
                    , verts[i].uv1
                    , verts[i].normal
                    , verts[i].tangent
                );
            }

            AddTriangle(startIdx, startIdx + 1, startIdx + 2, subMesh);
            AddTriangle(startIdx + 2, startIdx + 3, startIdx, subMesh);
        }

        public void FillMesh(Mesh mesh)
        {
            // The mesh is cleared before the size check, so when the limit is exceeded the mesh is
            // left empty.
            mesh.Clear();

            if (m_positions.Count >= 65000)
                throw new ArgumentException("Mesh can not have more than 65000 verticies");

            mesh.SetVertices(m_positions);
            mesh.SetColors(m_colors);
            mesh.SetUVs(0, m_uv0S);
            mesh.SetUVs(1, m_uv1S);
            mesh.SetNormals(m_normals);
            mesh.SetTangents(m_tangents);

            int size = m_subIndices.Count;
            // subMeshCount is set first so that SetTriangles can address every submesh index.
            mesh.subMeshCount = size;
            for (int i = 0; i < size; ++i)
            {
                mesh.SetTriangles(m_subIndices[i], i);
            }
            
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// One instance shared by all callers through a static field. Each user is expected to
        /// Clear it before building.
        /// </summary>
        public static SubmeshVertexHelper SharedInstance = new SubmeshVertexHelper();
	}
}
