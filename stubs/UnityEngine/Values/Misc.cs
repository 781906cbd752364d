// Stand-in for UnityEngine.Hash128 and CombineInstance (Unity engine): plain values, no engine.
using System;
using System.Text;

namespace UnityEngine
{
	// 128-bit hash held as 16 bytes; Parse and ToString use 32 hex digits, two per byte in order.
	public struct Hash128 : IEquatable<Hash128>
	{
		private ulong m_high;
		private ulong m_low;

		// Reads up to 32 hex digits; missing or invalid digits count as 0.
		public static Hash128 Parse(string hashString)
		{
			Hash128 hash = new Hash128();
			if (hashString == null)
			{
				return hash;
			}
			for (int i = 0; i < 32 && i < hashString.Length; i++)
			{
				int digit = HexValue(hashString[i]);
				if (i < 16)
				{
					hash.m_high |= (ulong)digit << (60 - 4 * i);
				}
				else
				{
					hash.m_low |= (ulong)digit << (60 - 4 * (i - 16));
				}
			}
			return hash;
		}

		private static int HexValue(char c)
		{
			if (c >= '0' && c <= '9')
			{
				return c - '0';
			}
			if (c >= 'a' && c <= 'f')
			{
				return c - 'a' + 10;
			}
			if (c >= 'A' && c <= 'F')
			{
				return c - 'A' + 10;
			}
			return 0;
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder(32);
			text.Append(m_high.ToString("x16"));
			text.Append(m_low.ToString("x16"));
			return text.ToString();
		}

		public static bool operator ==(Hash128 a, Hash128 b) { return a.m_high == b.m_high && a.m_low == b.m_low; }
		public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }

		public bool Equals(Hash128 other) { return this == other; }
		public override bool Equals(object other) { return other is Hash128 && this == (Hash128)other; }
		public override int GetHashCode() { return m_high.GetHashCode() ^ m_low.GetHashCode(); }
	}

	// Input to Mesh.CombineMeshes: a mesh and the matrix that places it.
	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}
}
