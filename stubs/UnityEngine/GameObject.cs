// Stand-in for UnityEngine.GameObject (Unity engine): components, active state, tags, layers, scene membership, prefab assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal SceneManagement.Scene m_scene;
		// A prefab asset: in no scene, never awake, not found by Find/FindObjectOfType; Instantiate clones it into the scene.
		internal bool m_asset;
		Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool forClone)
		{
			this.name = name;
			// Every object gets a RectTransform in this stub, unlike Unity, where an ordinary game
			// object has a plain Transform.
			m_transform = new RectTransform();
			m_transform.Attach(this);
			m_components.Add(m_transform);
			m_scene = SceneManagement.SceneManager.GetActiveScene();
			s_all.Add(this);
		}

		internal static GameObject NewAsset(string name)
		{
			var go = new GameObject(name, true);
			s_all.Remove(go);
			go.m_scene = default(SceneManagement.Scene);
			go.m_asset = true;
			return go;
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
		/// defined in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any integer is stored as the layer here, unlike Unity, which rejects layers outside 0 to
		/// 31.
		/// </summary>
		public int layer { get; set; }

		public SceneManagement.Scene scene
		{
			get { return transform.Root.gameObject.m_scene; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || !m_activeSelf)
				{
					return false;
				}
				Transform parent = m_transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			if (!value && wasActive)
			{
				foreach (GameObject go in SelfAndDescendants().Where(g => g.activeInHierarchy).Reverse().ToList())
				{
					go.DeactivateComponents();
				}
			}
			m_activeSelf = value;
			if (value && activeInHierarchy)
			{
				ActivateTree();
			}
		}

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in m_transform.m_children.ToList())
			{
				foreach (GameObject go in child.gameObject.SelfAndDescendants())
				{
					yield return go;
				}
			}
		}

		/// <summary>Wakes every component of the active part of this tree (Awake, then OnEnable).</summary>
		internal void ActivateTree()
		{
			if (!activeInHierarchy || m_asset)
			{
				return;
			}
			var objects = new List<GameObject>();
			CollectActive(objects);
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_components.ToList())
				{
					(c as Behaviour)?.Activate(awakeOnly: true);
				}
			}
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.m_components.ToList())
				{
					(c as Behaviour)?.Activate(awakeOnly: false);
				}
			}
		}

		void CollectActive(List<GameObject> list)
		{
			if (!m_activeSelf || m_destroyed)
			{
				return;
			}
			list.Add(this);
			foreach (Transform child in m_transform.m_children.ToList())
			{
				child.gameObject.CollectActive(list);
			}
		}

		void DeactivateComponents()
		{
			foreach (Component c in m_components.ToList())
			{
				(c as Behaviour)?.Deactivate();
			}
		}

		// Components -----------------------------------------------------------------------------

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Types whose required components are being added, so two that require each other add each once.
		readonly List<Type> m_requiring = new List<Type>();

		/// <summary>
		/// DisallowMultipleComponent is not checked here, so a second component of such a type is
		/// added, unlike Unity, which refuses it.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			m_requiring.Add(componentType);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null && !m_requiring.Contains(req.m_Type0))
				{
					AddComponent(req.m_Type0);
				}
			}
			m_requiring.Remove(componentType);
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return m_transform;
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			m_components.Add(c);
			if (activeInHierarchy && !m_asset && c is Behaviour b)
			{
				b.Activate(awakeOnly: true);
				b.Activate(awakeOnly: false);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (c != null && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			return m_components.FirstOrDefault(c => c != null && c.GetType().Name == type);
		}

		public T[] GetComponents<T>()
		{
			return m_components.Where(c => c != null).OfType<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return m_components.Where(c => c != null && type.IsInstanceOfType(c)).ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentsInChildren(type, false).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (m_destroyed || (!includeInactive && !activeInHierarchy))
			{
				return;
			}
			found.AddRange(GetComponents(type));
			foreach (Transform child in m_transform.m_children)
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentsInParent<T>(false).FirstOrDefault();
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			var found = new List<T>();
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					found.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		internal void RemoveComponent(Component c)
		{
			m_components.Remove(c);
		}

		// Messages -------------------------------------------------------------------------------

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// The options are ignored: a message that no component receives is dropped silently,
		/// unlike Unity, which logs an error for RequireReceiver.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in m_components.ToList())
			{
				if (c is MonoBehaviour mb)
				{
					mb.InvokeMessage(methodName, value);
				}
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				t.gameObject.SendMessage(methodName, value, options);
			}
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		// Find -----------------------------------------------------------------------------------

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				GameObject root = s_all.FirstOrDefault(g => g != null && g.activeInHierarchy && g.transform.parent == null && g.name == parts[0]);
				Transform found = root == null ? null : root.transform.Find(parts[1]);
				return found == null ? null : found.gameObject;
			}
			return s_all.FirstOrDefault(g => g != null && g.activeInHierarchy && g.name == name);
		}

		// Destroy --------------------------------------------------------------------------------

		internal override void DestroyNow()
		{
			if (m_destroyed)
			{
				return;
			}
			if (activeInHierarchy)
			{
				foreach (GameObject go in SelfAndDescendants().Where(g => g.activeInHierarchy).Reverse().ToList())
				{
					go.DeactivateComponents();
				}
			}
			foreach (GameObject go in SelfAndDescendants().Reverse().ToList())
			{
				foreach (Component c in go.m_components.Where(c => !c.m_destroyed).ToList())
				{
					(c as Behaviour)?.Destroyed();
					c.m_destroyed = true;
				}
				go.m_destroyed = true;
				s_all.Remove(go);
			}
			m_transform.SetParentRaw(null);
		}
	}
}
