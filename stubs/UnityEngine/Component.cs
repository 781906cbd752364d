// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): the message lifecycle
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) driven by Engine's frame loop, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Component : Object
	{
		GameObject m_gameObject;

		internal void Attach(GameObject go)
		{
			m_gameObject = go;
		}

		internal virtual void OnCloned(GameObject owner)
		{
			m_gameObject = owner;
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject == null ? null : m_gameObject.transform; }
		}

		public override string name
		{
			get { return m_gameObject == null ? base.name : m_gameObject.name; }
			set
			{
				if (m_gameObject != null)
				{
					m_gameObject.name = value;
				}
			}
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.tag == tag;
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			m_gameObject.GetComponents(results);
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			m_gameObject.GetComponentsInChildren(includeInactive, results);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public T[] GetComponentsInParent<T>()
		{
			return m_gameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			m_gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_gameObject.SendMessage(methodName, value);
		}

		/// <summary>
		/// The options are handed on to GameObject.SendMessage, which ignores them, so a message
		/// with no receiver is never reported here, unlike Unity, which logs an error under
		/// RequireReceiver.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.SendMessageUpwards(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			m_gameObject.SendMessageUpwards(methodName, null, options);
		}

		internal override void DestroyNow()
		{
			if (m_destroyed)
			{
				return;
			}
			// Destroying a Transform here destroys its whole game object, unlike Unity, which
			// refuses to destroy a Transform and logs an error.
			if (this is Transform)
			{
				m_gameObject.DestroyNow();
				return;
			}
			if (this is Behaviour b)
			{
				b.Deactivate();
				b.Destroyed();
			}
			m_destroyed = true;
			m_gameObject?.RemoveComponent(this);
		}
	}

	public partial class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_awoken;
		internal bool m_onEnableCalled;
		internal bool m_started;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (gameObject == null || !gameObject.activeInHierarchy || !m_awoken)
				{
					return;
				}
				if (value)
				{
					Activate(awakeOnly: false);
				}
				else if (m_onEnableCalled)
				{
					m_onEnableCalled = false;
					Engine.Message(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && gameObject != null && gameObject.activeInHierarchy && !gameObject.m_asset; }
		}

		internal override void OnCloned(GameObject owner)
		{
			base.OnCloned(owner);
			m_awoken = false;
			m_onEnableCalled = false;
			m_started = false;
			(this as MonoBehaviour)?.ClearRuntimeState();
		}

		internal void Activate(bool awakeOnly)
		{
			if (m_destroyed)
			{
				return;
			}
			if (!m_awoken)
			{
				m_awoken = true;
				Engine.Register(this);
				Engine.Message(this, "Awake");
			}
			if (!awakeOnly && m_enabled && !m_onEnableCalled && !m_destroyed && gameObject.activeInHierarchy)
			{
				m_onEnableCalled = true;
				Engine.Message(this, "OnEnable");
			}
		}

		internal void Deactivate()
		{
			if (m_onEnableCalled)
			{
				m_onEnableCalled = false;
				Engine.Message(this, "OnDisable");
			}
			(this as MonoBehaviour)?.StopAllCoroutines();
		}

		internal void Destroyed()
		{
			if (m_awoken)
			{
				Engine.Message(this, "OnDestroy");
			}
			Engine.Unregister(this);
			(this as MonoBehaviour)?.StopAllCoroutines();
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		List<Coroutine> m_coroutines = new List<Coroutine>();
		List<Engine.Invocation> m_invocations = new List<Engine.Invocation>();

		internal void ClearRuntimeState()
		{
			m_coroutines = new List<Coroutine>();
			m_invocations = new List<Engine.Invocation>();
		}

		// Coroutines -----------------------------------------------------------------------------

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!isActiveAndEnabled && gameObject != null && !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine, null, start: false);
			m_coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			Coroutine c = StartCoroutine(routine);
			if (c != null)
			{
				c.m_methodName = methodName;
			}
			return c;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_coroutines.Where(c => c.m_routine == routine).ToList())
			{
				c.Stop();
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine?.Stop();
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_coroutines.Where(c => c.m_methodName == methodName).ToList())
			{
				c.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToList())
			{
				c.Stop();
			}
			m_coroutines.Clear();
		}

		internal void CoroutineEnded(Coroutine c)
		{
			m_coroutines.Remove(c);
		}

		internal void AdoptCoroutine(Coroutine c)
		{
			m_coroutines.Add(c);
		}

		// Invoke ---------------------------------------------------------------------------------

		public void Invoke(string methodName, float time)
		{
			m_invocations.Add(new Engine.Invocation(this, methodName, Time.time + time, -1f));
			Engine.Register(this);
		}

		public bool IsInvoking(string methodName)
		{
			return m_invocations.Any(i => i.Method == methodName);
		}

		internal void RunInvocations()
		{
			if (m_invocations.Count == 0 || !isActiveAndEnabled)
			{
				return;
			}
			foreach (Engine.Invocation inv in m_invocations.ToList())
			{
				if (inv.Due > Time.time)
				{
					continue;
				}
				if (inv.Repeat > 0f)
				{
					inv.Due += inv.Repeat;
				}
				else
				{
					m_invocations.Remove(inv);
				}
				InvokeMessage(inv.Method, null);
			}
		}

		internal void InvokeMessage(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName);
			if (m == null)
			{
				return;
			}
			object result = Engine.Call(this, m, m.GetParameters().Length == 0 ? null : new[] { value });
			if (result is IEnumerator routine && isActiveAndEnabled)
			{
				StartCoroutine(routine);
			}
		}
	}
}
