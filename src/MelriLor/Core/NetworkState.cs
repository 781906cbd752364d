using System;
using UnityEngine;

namespace MelriLor.Core
{
	/// <summary>
	/// The device's connection as the player reports it; the behaviour, created on the first subscription,
	/// watches it each frame and raises NetworkStateChanged when it changes.
	/// </summary>
	public class NetworkState : Singleton<NetworkState>
	{
		public enum Status
		{
			Online,
			Offline,
			NotReachable,
		}

		static event Action<Status> s_networkStateChanged;

		Status m_lastState;

		public static Status CurrentState
		{
			get
			{
				return UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ? Status.Offline : Status.Online;
			}
		}

		public static event Action<Status> NetworkStateChanged
		{
			add
			{
				s_networkStateChanged += value;
				if (!Exists)
				{
					Instance.enabled = true;
				}
			}
			remove { s_networkStateChanged -= value; }
		}

		void Awake()
		{
			m_lastState = CurrentState;
		}

		void Update()
		{
			Status state = CurrentState;
			if (state != m_lastState)
			{
				m_lastState = state;
				if (s_networkStateChanged != null)
				{
					s_networkStateChanged(state);
				}
			}
		}
	}
}
