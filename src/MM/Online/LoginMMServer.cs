/*
 * Two coroutine requests chain the sign-in. FenbeLioLogin reuses an authenticated backend user or
 * logs one in, then saves it to disk. LoginMMServer waits for the online services, returns early
 * when already logged in, otherwise runs the backend login from MonsterMasterUser, logs the player
 * state into the player service, waits for the optional dispatch condition, and only then applies
 * the login reply and announces the login.
 */
namespace MM.Online
{
    using System;
    using System.Collections;
    using MelriLor.Core;
    using MelriLor.FenbeLio;
    using MelriLor.FenbeLio.Services;
    using UnityEngine;

    /// <summary>
    /// Signs the backend user in: the stored user if there is one, else a new anonymous one, and stores the result.
    /// </summary>
    public class FenbeLioLogin : ServiceRequest
    {
        public User User { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            UserService userService = CoreObjectManager.ServiceManager.GetService<UserService>();
            if (userService.IsCurrentUserAuthenticated)
            {
                this.User = userService.CurrentUser;
                this.IsSuccessful = true;
                yield break;
            }

            User user = userService.CurrentUser ?? OnlineServiceManager.LoadFenbeLioUserFromDisk();
            // The current or saved user logs in again with its primary auth type and token; with
            // no user at all, a Guid login is made with null user and token.
            var login = user != null ? userService.Login(user, user.PrimaryAuthService.Type, user.PrimaryAuthService.Token) : userService.Login(null, AuthType.Guid, null);
            yield return login.Wait();

            // Status is copied even on failure so callers see the login error.
            this.Status = new RequestStatus(login.Request.Status);
            if (login.IsSuccessful && login.Data.User != null)
            {
                this.User = login.Data.User;
                NameEntry.ApplyAlias(this.User);
                // Saved only on success, so a failed login leaves the stored user as it was.
                OnlineServiceManager.SaveFenbeLioUserToDisk(this.User, false);
                if (SceneSingleton<TestDirector>.Exists)
                {
                    SceneSingleton<TestDirector>.Instance.SubmitFenbelioID(this.User.FenbeLioID.ToString());
                }
                this.IsSuccessful = true;
            }
        }
    }

    /// <summary>
    /// Logs the player in to the game server once, after the backend user; the reply fills the player state
    /// as soon as the dispatch condition allows. Later logins return the player already logged in.
    /// </summary>
    public class LoginMMServer : ServiceRequest
    {
        private PlayerState m_playerState;
        private Func<bool> m_dispatchCondition;

        public LoginMMServer(PlayerState playerState, Func<bool> dispatchCondition)
        {
            this.m_playerState = playerState;
            this.m_dispatchCondition = dispatchCondition;
        }

        public PlayerState Player { get; private set; }

        protected override IEnumerator ProcessRequest()
        {
            // Waits until the online service manager exists and reports Ready, since the player
            // service is fetched from it next.
            yield return new WaitUntil(() => OnlineServiceManager.Instance != null && OnlineServiceManager.Instance.Ready);

            PlayerService playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
            if (playerService.IsloggedIn)
            {
                this.Status = new RequestStatus(Error.None, null);
                this.Player = playerService.PlayerState;
                this.IsSuccessful = true;
                yield break;
            }

            FenbeLioLogin fenbeLioLogin = MonsterMasterUser.FenbeLioLogin();
            yield return fenbeLioLogin;
            if (!fenbeLioLogin.IsSuccessful)
            {
                this.Status = fenbeLioLogin.Status;
                yield break;
            }

            // A null state passed to the constructor falls back to the global player state.
            PlayerState playerState = this.m_playerState != null ? this.m_playerState : Singleton<PlayerState>.Instance;
            AsyncMMOperation<PlayerState> login = playerService.Login(playerState);
            yield return login.Wait();

            this.Status = login.Request.Status;
            // Checks the service's logged-in flag rather than the operation result; Status already
            // holds the reply's status either way.
            if (!playerService.IsloggedIn)
            {
                yield break;
            }

            if (this.m_dispatchCondition != null)
            {
                // The reply is held, not dropped, until the caller's condition returns true; a
                // null condition dispatches at once.
                yield return new WaitUntil(this.m_dispatchCondition);
            }

            playerState.Login(fenbeLioLogin.User.FenbeLioID);
            // The login reply is dispatched after playerState.Login, and the static PlayerLoggedIn
            // announcement comes last, once Player and IsSuccessful are set.
            MessageDispatcher.Instance.OnMessageReceived(login.Request);

            this.Player = playerService.PlayerState;
            this.IsSuccessful = true;
            PlayerService.PlayerLoggedIn(playerState);
        }
    }
}
