// Stand-in for the Facebook SDK for Unity (FB, AccessToken, the login result): there is no Facebook app here, so
// initialising completes and every login ends with an error, never signed in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		AccessToken AccessToken { get; }
		bool Cancelled { get; }
		string Error { get; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string TokenString { get; private set; }
	}

	public static class FB
	{
		private class LoginResult : ILoginResult
		{
			public AccessToken AccessToken { get { return null; } }
			public bool Cancelled { get { return false; } }
			public string Error { get { return "Facebook sign-in is not available"; } }
		}

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null)
			{
				callback(new LoginResult());
			}
		}
	}
}
