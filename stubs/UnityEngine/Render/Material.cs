// Stand-in for UnityEngine.Material, MaterialPropertyBlock, Shader and Rendering.CompareFunction (Unity engine):
// keeps the property values set on them, shades nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static int PropertyToID(string name)
		{
			return Animator.StringToHash(name);
		}
	}

	public class Material : Object
	{
		internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		internal Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			CopyPropertiesFromMaterial(source);
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
		}

		public Shader shader { get; set; }

		public int renderQueue { get; set; } = -1;

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector4 st = GetVector("_MainTex_ST"); return new Vector2(st.z, st.w); }
			set { Vector4 st = HasProperty("_MainTex_ST") ? GetVector("_MainTex_ST") : new Vector4(1f, 1f, 0f, 0f); SetVector("_MainTex_ST", new Vector4(st.x, st.y, value.x, value.y)); }
		}

		public bool HasProperty(string name)
		{
			return HasProperty(Shader.PropertyToID(name));
		}

		public bool HasProperty(int nameID)
		{
			return m_values.ContainsKey(nameID);
		}

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (KeyValuePair<int, object> pair in mat.m_values)
			{
				m_values[pair.Key] = pair.Value;
			}
		}

		public void SetFloat(string name, float value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { m_values[nameID] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { return m_values.TryGetValue(nameID, out object v) && v is float f ? f : 0f; }
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public void SetColor(string name, Color value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_values[nameID] = value; }
		public Color GetColor(string name) { return m_values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : default(Color); }
		public void SetVector(string name, Vector4 value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetVector(int nameID, Vector4 value) { m_values[nameID] = value; }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return m_values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default(Vector4); }
		public void SetTexture(string name, Texture value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { m_values[nameID] = value; }
		public Texture GetTexture(string name) { return m_values.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void SetColor(string name, Color value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_values[nameID] = value; }
		public void SetVector(string name, Vector4 value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetVector(int nameID, Vector4 value) { m_values[nameID] = value; }
		public void SetTexture(string name, Texture value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetTexture(int nameID, Texture value) { m_values[nameID] = value; }
	}
}

namespace UnityEngine.Rendering
{
	public enum CompareFunction
	{
		Disabled = 0,
		Never = 1,
		Less = 2,
		Equal = 3,
		LessEqual = 4,
		Greater = 5,
		NotEqual = 6,
		GreaterEqual = 7,
		Always = 8
	}
}
