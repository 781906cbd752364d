// Stand-in for UnityEngine.Object (Unity engine): names, ids, null after Destroy, Instantiate cloning, FindObjectOfType, DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId;
		readonly int m_id = ++s_nextId;
		internal bool m_destroyed;
		string m_name;

		public virtual string name
		{
			get { return m_name ?? ""; }
			set { m_name = value; }
		}

		public int GetInstanceID()
		{
			return m_id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			var o = other as Object;
			if (other != null && o == null)
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		// Destroy --------------------------------------------------------------------------------

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (obj == null)
			{
				return;
			}
			if (t > 0f)
			{
				Engine.DestroyLater(obj, Time.time + t);
				return;
			}
			if (Engine.InFrame)
			{
				Engine.DestroyAtEndOfFrame(obj);
				return;
			}
			obj.DestroyNow();
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj != null)
			{
				obj.DestroyNow();
			}
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			DestroyImmediate(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		internal virtual void DestroyNow()
		{
			m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.Root.gameObject);
			}
		}

		// Find -----------------------------------------------------------------------------------

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in GameObject.s_all.ToArray())
			{
				if (go == null || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_components)
				{
					if (c != null && type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		// Instantiate ----------------------------------------------------------------------------

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Clone(original, parent, worldPositionStays, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, false, Tuple.Create(position, rotation));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, Tuple.Create(position, rotation));
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, null, false, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Clone(original, parent, false, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Clone(original, parent, instantiateInWorldSpace, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, false, Tuple.Create(position, rotation));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Clone(original, parent, false, Tuple.Create(position, rotation));
		}

		static Object Clone(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.ResetIdentity(original.name + "(Clone)");
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(sourceGo, map);
			clone.name = sourceGo.name + "(Clone)";
			foreach (Object copy in map.Values.ToList())
			{
				if (copy is Component)
				{
					RemapFields(copy, map);
				}
			}
			if (placement != null)
			{
				clone.transform.SetParent(parent, false);
				clone.transform.position = placement.Item1;
				clone.transform.rotation = placement.Item2;
			}
			else if (parent != null)
			{
				clone.transform.SetParent(parent, worldPositionStays);
			}
			else
			{
				clone.transform.SetParent(null, false);
			}
			clone.ActivateTree();
			return map[original];
		}

		void ResetIdentity(string newName)
		{
			typeof(Object).GetField("m_id", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, ++s_nextId);
			m_destroyed = false;
			m_name = newName;
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name, true);
			clone.m_activeSelf = source.m_activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			foreach (Component c in source.m_components)
			{
				if (c is Transform t)
				{
					map[t] = clone.transform;
					clone.transform.CopyLocalFrom(t);
					continue;
				}
				var copy = (Component)c.MemberwiseClone();
				copy.ResetIdentity(null);
				copy.OnCloned(clone);
				clone.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.m_children.ToList())
			{
				GameObject childClone = CloneHierarchy(child.gameObject, map);
				childClone.transform.SetParentRaw(clone.transform);
			}
			return clone;
		}

		/// <summary>
		/// A copy's UnityEvents start empty: listeners added at run time are not copied.
		/// </summary>
		static bool IsUnityEvent(Type type)
		{
			for (; type != null; type = type.BaseType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Events.UnityEventBase<>))
				{
					return true;
				}
			}
			return false;
		}

		static void RemapFields(Object target, Dictionary<Object, Object> map)
		{
			for (Type t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine"))
					{
						continue;
					}
					object value = f.GetValue(target);
					if (value is Object o)
					{
						if (map.TryGetValue(o, out Object mapped))
						{
							f.SetValue(target, mapped);
						}
					}
					else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
					{
						var copy = (Array)array.Clone();
						for (int i = 0; i < copy.Length; i++)
						{
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object mapped))
							{
								copy.SetValue(mapped, i);
							}
						}
						f.SetValue(target, copy);
					}
					else if (value != null && IsUnityEvent(value.GetType()))
					{
						f.SetValue(target, Activator.CreateInstance(value.GetType()));
					}
					else if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
					{
						var copy = (IList)Activator.CreateInstance(value.GetType());
						foreach (object e in list)
						{
							copy.Add(e is Object eo && map.TryGetValue(eo, out Object mapped) ? mapped : e);
						}
						f.SetValue(target, copy);
					}
				}
			}
		}
	}
}
