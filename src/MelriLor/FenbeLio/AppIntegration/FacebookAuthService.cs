using System;
using Facebook.Unity;

namespace MelriLor.FenbeLio.AppIntegration
{
	/// <summary>
	/// Signs in with Facebook: hands back the token of the Facebook login, asking the player to log in when UI is allowed.
	/// </summary>
	public class FacebookAuthService : AuthService
	{
		private static readonly string[] s_readPermissions = { "public_profile", "user_friends" };

		public override string AuthServiceName
		{
			get { return AuthType.Facebook; }
		}

		public override void AuthenticateUser(bool allowUI, Action<bool, string> onAuthenticated)
		{
			if (FB.IsInitialized)
			{
				this.LogIn(allowUI, onAuthenticated);
			}
			else
			{
				FB.Init(() => this.LogIn(allowUI, onAuthenticated));
			}
		}

		private void LogIn(bool allowUI, Action<bool, string> onAuthenticated)
		{
			if (FB.IsLoggedIn)
			{
				onAuthenticated(true, AccessToken.CurrentAccessToken.TokenString);
			}
			else if (!allowUI || !FB.IsInitialized)
			{
				onAuthenticated(false, null);
			}
			else
			{
				FB.LogInWithReadPermissions(s_readPermissions, (ILoginResult result) =>
				{
					bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.AccessToken != null;
					onAuthenticated(success, success ? result.AccessToken.TokenString : null);
				});
			}
		}
	}
}
