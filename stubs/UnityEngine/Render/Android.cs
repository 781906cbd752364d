// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (Unity engine): there is no JVM here, so every
// call and field read gives the default value, and a Java object asked for is an empty one that answers the same.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Default<T>();
		}

		public T Get<T>(string fieldName)
		{
			return Default<T>();
		}

		public T GetStatic<T>(string fieldName)
		{
			return Default<T>();
		}

		private static T Default<T>()
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(null) : default(T);
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
