// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, MeshFilter, LineRenderer, TrailRenderer,
// ParticleSystem and Light (Unity engine): keep the values set on them, draw nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_sharedMaterials = new Material[0];
		bool m_instanced;
		MaterialPropertyBlock m_block = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;

		public int sortingOrder { get; set; }

		public int sortingLayerID { get; set; }

		public string sortingLayerName { get; set; } = "Default";

		public Bounds bounds
		{
			get { return new Bounds { center = transform.position }; }
		}

		public Material sharedMaterial
		{
			get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
			set { m_sharedMaterials = new[] { value }; m_instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_sharedMaterials.Clone(); }
			set { m_sharedMaterials = value ?? new Material[0]; m_instanced = false; }
		}

		// As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
		public Material material
		{
			get { return materials.Length > 0 ? m_sharedMaterials[0] : null; }
			set { sharedMaterial = value; m_instanced = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					m_sharedMaterials = m_sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
					m_instanced = true;
				}
				return (Material[])m_sharedMaterials.Clone();
			}
			set { sharedMaterials = value; m_instanced = true; }
		}

		internal override void OnCloned(GameObject owner)
		{
			base.OnCloned(owner);
			MaterialPropertyBlock block = m_block;
			m_block = new MaterialPropertyBlock();
			SetPropertyBlock(block);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_block.m_values.Clear();
			if (properties != null)
			{
				foreach (KeyValuePair<int, object> pair in properties.m_values)
				{
					m_block.m_values[pair.Key] = pair.Value;
				}
			}
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_values.Clear();
			foreach (KeyValuePair<int, object> pair in m_block.m_values)
			{
				dest.m_values[pair.Key] = pair.Value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class SpriteRenderer : Renderer
	{
		public SpriteRenderer()
		{
			sharedMaterial = new Material() { name = "Sprites-Default" };
		}

		public Sprite sprite { get; set; }

		public Color color { get; set; } = Color.white;
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public sealed class LineRenderer : Renderer
	{
		List<Vector3> m_positions = new List<Vector3>();

		public float startWidth { get; set; } = 1f;

		public float endWidth { get; set; } = 1f;

		internal override void OnCloned(GameObject owner)
		{
			base.OnCloned(owner);
			m_positions = new List<Vector3>(m_positions);
		}

		public void SetPosition(int index, Vector3 position)
		{
			while (m_positions.Count <= index)
			{
				m_positions.Add(Vector3.zero);
			}
			m_positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		bool m_instanced;

		public Mesh sharedMesh
		{
			get { return m_mesh; }
			set { m_mesh = value; m_instanced = false; }
		}

		// As in Unity, reading mesh gives this filter its own copy of the shared mesh (or a new one).
		public Mesh mesh
		{
			get
			{
				if (!m_instanced)
				{
					m_mesh = m_mesh == null ? new Mesh() : m_mesh.Copy();
					m_instanced = true;
				}
				return m_mesh;
			}
			set { m_mesh = value; m_instanced = true; }
		}
	}

	public sealed class ParticleSystem : Component
	{
		public Color startColor { get; set; } = Color.white;
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
