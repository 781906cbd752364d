// Stand-in for UnityEngine.Mathf (Unity engine): float math helpers over System.Math, no engine.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Log10(float f) { return (float)Math.Log10(f); }

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		/// <summary>
		/// An empty array throws IndexOutOfRangeException here, where Unity returns 0.
		/// </summary>
		public static float Max(params float[] values) { float m = values[0]; foreach (float v in values) { m = v > m ? v : m; } return m; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		// 1 for zero and positive values, -1 for negative ones (Unity never returns 0).
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		// Unity rounds halves to the even neighbour, like System.Math.Round.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
			{
				return 0f;
			}
			return value > 1f ? 1f : value;
		}

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta)
			{
				return target;
			}
			return current + Sign(target - current) * maxDelta;
		}

		// Relative tolerance of 1e-6, with a floor of eight times float.Epsilon.
		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
		}

		// 2D gradient (Perlin) noise mapped to roughly 0..1; the same inputs always give the
		// same output. The lattice is a fixed shuffle, so values differ from Unity's own table.
		public static float PerlinNoise(float x, float y)
		{
			int xi = (int)Math.Floor(x);
			int yi = (int)Math.Floor(y);
			float xf = x - xi;
			float yf = y - yi;
			int x0 = xi & 255;
			int y0 = yi & 255;
			float u = Fade(xf);
			float v = Fade(yf);
			int[] p = Permutation;
			int aa = p[p[x0] + y0];
			int ab = p[p[x0] + y0 + 1];
			int ba = p[p[x0 + 1] + y0];
			int bb = p[p[x0 + 1] + y0 + 1];
			float x1 = LerpUnclamped(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
			float x2 = LerpUnclamped(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
			float n = LerpUnclamped(x1, x2, v);
			// The result is clamped into 0..1 here, whereas Unity documents that its PerlinNoise
			// may return values slightly below 0 or above 1.
			return Clamp01((n + 1f) * 0.5f);
		}

		private static float Fade(float t)
		{
			return t * t * t * (t * (t * 6f - 15f) + 10f);
		}

		private static float Grad(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		private static int[] s_permutation;

		private static int[] Permutation
		{
			get
			{
				if (s_permutation == null)
				{
					int[] table = new int[256];
					for (int i = 0; i < 256; i++)
					{
						table[i] = i;
					}
					System.Random shuffle = new System.Random(1337);
					for (int i = 255; i > 0; i--)
					{
						int j = shuffle.Next(i + 1);
						int swap = table[i];
						table[i] = table[j];
						table[j] = swap;
					}
					int[] doubled = new int[513];
					for (int i = 0; i < 513; i++)
					{
						doubled[i] = table[i & 255];
					}
					s_permutation = doubled;
				}
				return s_permutation;
			}
		}
	}
}
