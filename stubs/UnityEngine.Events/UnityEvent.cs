// Stand-in for UnityEngine.Events.UnityAction and UnityEvent (Unity engine): a list of listeners called in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	public abstract class UnityEventBase<TAction> where TAction : Delegate
	{
		internal readonly List<TAction> m_listeners = new List<TAction>();

		public void AddListener(TAction call)
		{
			m_listeners.Add(call);
		}

		public void RemoveListener(TAction call)
		{
			// List.Remove drops only the first matching delegate, while Unity's UnityEvent removes
			// every registration of the same target and method.
			m_listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		internal TAction[] Listeners()
		{
			return m_listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase<UnityAction>
	{
		public void Invoke()
		{
			foreach (UnityAction call in Listeners())
			{
				call();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
	{
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in Listeners())
			{
				call(arg0);
			}
		}
	}
}
