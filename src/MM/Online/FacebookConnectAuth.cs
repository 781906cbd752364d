/*
 * Links a "guid" user to a Facebook login as a coroutine request. It waits for the server and
 * takes a static busy flag so that instances run one at a time. It then gets a Facebook token,
 * upgrades an anonymous user, logs in with the token, waits for a friends update and saves the
 * user to disk. AuthenticationStatus reports the stage reached, and FullSyncRequired tells the
 * caller the login landed on another account.
 */
using UnityEngine;
using System.Collections;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio.AppIntegration;


namespace MM.Online
{
	public class FacebookConnectAuth : ServiceRequest
	{
        /// <summary>
        /// Shared by all instances; a later request waits at the WaitWhile until the running one
        /// clears it on either exit.
        /// </summary>
        private static bool s_busy = false;
        
        public FacebookConnectAuth()
        {
            this.FullSyncRequired = false;
            this.AuthenticationStatus = AuthStatus.Authenticating;
        }

        public string AuthToken {get; private set;}
        public bool FullSyncRequired {get; private set;}
        public AuthStatus AuthenticationStatus {get; private set;}

        public enum AuthStatus
        {
            Authenticating,
            Upgrading,
            FenbelioLogin,
            UpdatingFriends,
            Error,
            Done,
        }

		protected override IEnumerator ProcessRequest()
		{
            yield return new WaitUntil(() => OnlineServiceManager.Instance.FenbeLioServer.IsReady);
            if(s_busy)
            {
                yield return new WaitWhile(() => s_busy);
            }
            s_busy = true;

            var userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            // Without a current "guid" user the request ends as Error and frees the busy flag;
            // failures further on keep the last stage reached rather than Error.
            if(userService.CurrentUser == null || userService.CurrentUser.PrimaryAuthService.Type != "guid")
            {
                AuthenticationStatus = AuthStatus.Error;
                s_busy = false;
                yield break;
            }

            var authService = AuthServiceManager.Instance.GetAuthService("facebook");
            if(authService)
            {
                var user = userService.CurrentUser;
                bool handlerSuccess = false;
                bool handlerAuthenticated = false;
                string handlerToken = string.Empty;
                // handlerAuthenticated is set last, so the WaitUntil resumes only after success
                // and token are stored; an empty token counts as failure.
                authService.AuthenticateUser(true, (bool success, string token) =>
                {
                    handlerSuccess = success && !string.IsNullOrEmpty(token);
                    handlerToken = token;
                    handlerAuthenticated = true;
                    return;
                });
                yield return new WaitUntil(() => handlerAuthenticated);
                if(handlerSuccess)
                {
                    bool isAnonymous = userService.IsCurrentUserAuthenticated && userService.CurrentUser.IsAnonymous;
                    // Captured before upgrade and login so it can be compared with the id of the
                    // user that login returns.
                    long userId = userService.CurrentUser.FenbeLioID;
                    if(isAnonymous)
                    {
                        AuthenticationStatus = AuthStatus.Upgrading;
                        var request = userService.UpgradeUser(null, "facebook", handlerToken);
                        yield return request.Wait();
                    }
                    
                    bool friendsUpdated = false;
                    // Subscribed before Login starts, so a friends update raised during login is
                    // not missed.
                    userService.FriendsUpdated += (friends) => {
                        friendsUpdated = true;
                    };
                    
                    AuthenticationStatus = AuthStatus.FenbelioLogin;
                    var loginRequest = userService.Login(null, authService.AuthServiceName, handlerToken);
                    yield return loginRequest.Wait();
                    if(loginRequest.Data.User != null)
                    {
                        AuthenticationStatus = AuthStatus.UpdatingFriends;
                        yield return new WaitUntil(() => friendsUpdated);
                        
                        user = loginRequest.Data.User;
                        // Example: a guest with id 100 whose Facebook login resolves to account
                        // 200 sets FullSyncRequired; staying at 100 leaves it false.
                        if(user.FenbeLioID != userId)
                        {
                            FullSyncRequired = true;
                        }
                        AuthenticationStatus = AuthStatus.Done;
                        IsSuccessful = true;
                        OnlineServiceManager.SaveFenbeLioUserToDisk(user, false);
                    }
                }
            }
            
            s_busy = false;
        }
	}
}
