/*
 * Signs the backend user in, or adds a sign-in method to the account, and keeps the signed-in User
 * and their friends between calls. Login and UpgradeUser both go through SendUserRequest, which
 * sends the auth type, id, token and platform and returns an operation at once. Later OnUserReply
 * fills the User from the reply and makes it CurrentUser. It replaces the friend list when the
 * reply has one, raises FriendsUpdated and then completes the operation. Logout drops both pieces
 * of state.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// The signed-in backend user: login gives the user its id and session, and the friends the backend knows.
	/// </summary>
	public class UserService : OnlineService
	{
		public class LoginResponse
		{
			/// <summary>
			/// Left null when the request failed or the reply had no user object; the operation
			/// completes either way.
			/// </summary>
			public User User;
		}

		protected override string ServiceURLName { get { return "user"; } }
		protected override string ServiceVersionString { get { return "v1"; } }

		public event Action<List<User>> FriendsUpdated;

		public User CurrentUser { get; private set; }
		public List<User> CurrentUserFriends { get; private set; }

		public bool IsCurrentUserAuthenticated
		{
			get { return this.CurrentUser != null && this.CurrentUser.IsAuthenticated; }
		}

		public UserService()
		{
			this.CurrentUserFriends = new List<User>();
		}

		/// <summary>
		/// Signs the user in with the given auth service. With no user a new one is made; a new guid user gets a fresh id and secret.
		/// </summary>
		public AsyncFenbeLioOperation<LoginResponse> Login(User user, string authType, string token)
		{
			if (user == null)
			{
				string id = authType == AuthType.Guid ? Guid.NewGuid().ToString("N") : null;
				user = new User(authType, id, authType == AuthType.Guid ? Guid.NewGuid().ToString("N") : token);
			}

			// When a user is passed in, the request uses that user's primary auth type and id, not
			// the authType argument, and an empty token falls back to the token stored on the
			// user.
			return this.SendUserRequest("login", user, user.PrimaryAuthService.Type, user.PrimaryAuthService.ID, string.IsNullOrEmpty(token) ? user.PrimaryAuthService.Token : token);
		}

		/// <summary>
		/// Adds another auth service to the current account.
		/// </summary>
		public AsyncFenbeLioOperation<LoginResponse> UpgradeUser(User user, string authType, string token)
		{
			// Sends no auth id; the id for the new service comes back as auth_id in the reply.
			return this.SendUserRequest("upgrade", user ?? this.CurrentUser, authType, null, token);
		}

		public void Logout()
		{
			this.CurrentUser = null;
			// A new list rather than Clear, so a list handed out earlier keeps its entries.
			this.CurrentUserFriends = new List<User>();
		}

		private AsyncFenbeLioOperation<LoginResponse> SendUserRequest(string path, User user, string authType, string authId, string token)
		{
			// Login is sent with no user; every other path sends CurrentUser.
			Request request = new Request(this.GetServiceURL(path), path == "login" ? null : this.CurrentUser);
			AsyncFenbeLioOperation<LoginResponse> op = new AsyncFenbeLioOperation<LoginResponse>(request);
			request.SetArgument("type", authType);
			request.SetArgument("id", authId);
			request.SetArgument("token", token);
			request.SetArgument("platform", Constants.FenbeLioPlatform);
			request.SetCompleteCallback((r) => { this.OnUserReply(r, op, user, authType, authId, token); });
			this.m_requestManager.SendRequest(request);
			return op;
		}

		private void OnUserReply(Request request, AsyncFenbeLioOperation<LoginResponse> op, User user, string authType, string authId, string token)
		{
			LoginResponse response = new LoginResponse();
			IDictionary<string, object> userData;
			if (request.IsSuccessful && request.ResponseData.TryGetTypedValue("user", out userData))
			{
				long id;
				string name, session, replyId;
				userData.TryGetTypedValue("id", out id);
				userData.TryGetTypedValue("name", out name);
				userData.TryGetTypedValue("session", out session);
				if (userData.TryGetTypedValue("auth_id", out replyId))
				{
					// The reply's auth_id updates the primary service when the types match.
					// Otherwise a new service is added only when none of that type exists yet, so
					// a repeated upgrade leaves the first one unchanged.
					if (user.PrimaryAuthService.Type == authType)
					{
						user.PrimaryAuthService.ID = replyId;
						user.PrimaryAuthService.Token = token;
					}
					else if (!user.AllAuthServices.Exists(a => a.Type == authType))
					{
						user.AllAuthServices.Add(new UserAuthService() { Type = authType, ID = replyId, Token = token });
					}
				}

				user.FenbeLioID = id;
				user.Name = name;
				user.SessionToken = session;
				this.CurrentUser = user;
				response.User = user;

				IList<object> friends;
				// Without a friends key the previous list stays and FriendsUpdated is not raised.
				if (userData.TryGetTypedValue("friends", out friends))
				{
					this.CurrentUserFriends = new List<User>();
					foreach (object friend in friends)
					{
						IDictionary<string, object> friendData = friend as IDictionary<string, object>;
						long friendId;
						string friendName;
						// Entries that are not objects or have no id are skipped.
						if (friendData != null && friendData.TryGetTypedValue("id", out friendId))
						{
							friendData.TryGetTypedValue("name", out friendName);
							this.CurrentUserFriends.Add(new User(authType, null, null) { FenbeLioID = friendId, Name = friendName });
						}
					}

					if (this.FriendsUpdated != null)
					{
						this.FriendsUpdated(this.CurrentUserFriends);
					}
				}
			}

			op.Complete(response);
		}
	}
}
