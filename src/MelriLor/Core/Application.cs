global using Application = UnityEngine.Application;

using System;

namespace MelriLor.Core
{
	/// <summary>
	/// Passes the player's pause and resume on as a static event; the behaviour is created the first time
	/// anything subscribes.
	/// </summary>
	public class Application : Singleton<Application>
	{
		static event Action<bool> s_applicationPaused;

		public static event Action<bool> ApplicationPaused
		{
			add
			{
				s_applicationPaused += value;
				if (!Exists)
				{
					Instance.enabled = true;
				}
			}
			remove { s_applicationPaused -= value; }
		}

		void OnApplicationPause(bool paused)
		{
			if (s_applicationPaused != null)
			{
				s_applicationPaused(paused);
			}
		}
	}
}
