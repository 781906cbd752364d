using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.FenbeLio.AppIntegration
{
	/// <summary>
	/// A way to sign in (facebook, google): it hands back a token for the backend.
	/// </summary>
	public abstract class AuthService : MonoBehaviour
	{
		public abstract string AuthServiceName { get; }

		public abstract void AuthenticateUser(bool allowUI, Action<bool, string> onAuthenticated);
	}

	/// <summary>
	/// Finds the sign-in services that sit beside it in the scene.
	/// </summary>
	public class AuthServiceManager : MonoBehaviour
	{
		private static AuthServiceManager s_instance;

		public static AuthServiceManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<AuthServiceManager>();
					if (s_instance == null)
					{
						s_instance = new GameObject("AuthServiceManager").AddComponent<AuthServiceManager>();
					}
				}

				return s_instance;
			}
		}

		public AuthService GetAuthService(string name)
		{
			foreach (AuthService service in FindObjectsOfType<AuthService>())
			{
				if (service.AuthServiceName == name)
				{
					return service;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// What to show when the backend says the app is too old to play.
	/// </summary>
	public abstract class ForceUpgradeHandler : MonoBehaviour
	{
		public abstract string Title { get; }
		public abstract string Body { get; }
		public abstract string Button { get; }
		public abstract string URL { get; }

		public void Show()
		{
			Debug.LogWarning(this.Title + ": " + this.Body);
			Application.OpenURL(this.URL);
		}
	}
}
