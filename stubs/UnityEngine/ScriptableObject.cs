// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance calls Awake and OnEnable, as Unity does.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			so.Wake();
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			Type type = StandInJson.FindType(className);
			return type == null ? null : CreateInstance(type);
		}

		internal void Wake()
		{
			Engine.Message(this, "Awake");
			Engine.Message(this, "OnEnable");
		}

		internal override void DestroyNow()
		{
			if (!m_destroyed)
			{
				Engine.Message(this, "OnDisable");
				Engine.Message(this, "OnDestroy");
			}
			base.DestroyNow();
		}
	}
}
