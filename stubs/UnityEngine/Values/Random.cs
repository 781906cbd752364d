// Stand-in for UnityEngine.Random (Unity engine): backed by System.Random, no engine.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static readonly System.Random s_random = new System.Random();

		// Uniform in [0, 1], both ends included.
		private static float NextValue()
		{
			lock (s_random)
			{
				return (float)(s_random.Next(0, 16777217) / 16777216.0);
			}
		}

		// Float: both min and max are possible results; the order of min and max does not matter.
		public static float Range(float min, float max)
		{
			return min + (max - min) * NextValue();
		}

		// Int: max is excluded; min is returned when min equals max. With min above max the
		// result lies in (max, min].
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			long span = (long)max - min;
			long offset;
			lock (s_random)
			{
				offset = s_random.NextInt64(Math.Abs(span));
			}
			return (int)(span > 0 ? min + offset : min - offset);
		}

		// A uniformly distributed point on the sphere of radius 1.
		public static Vector3 onUnitSphere
		{
			get
			{
				double z;
				double angle;
				lock (s_random)
				{
					z = s_random.NextDouble() * 2.0 - 1.0;
					angle = s_random.NextDouble() * 2.0 * Math.PI;
				}
				double r = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
			}
		}
	}
}
