// Stand-in for UnityEngine.TextAsset and ISerializationCallbackReceiver (Unity engine).
using System.Text;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}

	public partial class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			m_bytes = Encoding.UTF8.GetBytes(text ?? "");
		}

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_bytes); }
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}
	}
}

namespace UnityEngine
{
	public partial class Mesh : Object
	{
	}
}
