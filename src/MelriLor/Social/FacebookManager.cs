using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Social
{
	/// <summary>
	/// The player's Facebook session. Sign-in never signs in here, so the friend list stays empty.
	/// </summary>
	public class FacebookManager : Singleton<FacebookManager>
	{
		private List<FacebookFriend> m_friends = new List<FacebookFriend>();

		public List<FacebookFriend> Friends
		{
			get { return m_friends; }
		}
	}
}
