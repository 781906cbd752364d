/*
 * Hooks into the UserService the first time Friends is read and rebuilds the Facebook friend list
 * on each FriendsUpdated.
 */
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

namespace MelriLor.Social
{
	/// <summary>
	/// Keeps the player's Facebook friends: the backend friends that are linked to Facebook, refreshed
	/// whenever the backend sends the friend list.
	/// </summary>
	public class FacebookManager : Singleton<FacebookManager>
	{
		private List<FacebookFriend> m_friends = new List<FacebookFriend>();
		private UserService m_userService;

		public List<FacebookFriend> Friends
		{
			get
			{
				// Until the service manager has a UserService, reads return the empty list and the
				// hookup is tried again on the next read.
				if (m_userService == null && CoreObjectManager.ServiceManager != null)
				{
					m_userService = CoreObjectManager.ServiceManager.GetService<UserService>();
					if (m_userService != null)
					{
						m_userService.FriendsUpdated += OnFriendsUpdated;
						OnFriendsUpdated(m_userService.CurrentUserFriends);
					}
				}
				return m_friends;
			}
		}

		private void OnFriendsUpdated(List<User> friends)
		{
			// The same list is cleared and refilled, so a caller holding it sees the new friends;
			// friends with no Facebook auth service are left out.
			m_friends.Clear();
			for (int i = 0; i < friends.Count; ++i)
			{
				UserAuthService facebook = friends[i].AllAuthServices.Find(auth => auth.Type == AuthType.Facebook);
				if (facebook != null)
				{
					m_friends.Add(new FacebookFriend { ID = facebook.ID, Name = friends[i].Name });
				}
			}
		}

		private void OnDestroy()
		{
			// Unsubscribing keeps the service from calling into a destroyed object.
			if (m_userService != null)
			{
				m_userService.FriendsUpdated -= OnFriendsUpdated;
			}
		}
	}
}
