using System.Collections;
using GetSocialSdk.Core;
using MelriLor.FenbeLio;
using UnityEngine;

namespace MM.Online
{
	/// <summary>
	/// The Facebook requests the game makes: linking the account, a friend's picture and inviting friends.
	/// </summary>
	public static class FacebookAPI
	{
		public static FacebookConnectAuth ConnectToFacebook()
		{
			return new FacebookConnectAuth();
		}

		public static FacebookRequestPicture GetFacebookPicture(User friend)
		{
			return new FacebookRequestPicture(friend);
		}

		public static FacebookInviteFriends InviteFriends(string title, string message)
		{
			return new FacebookInviteFriends(title, message);
		}
	}

	/// <summary>
	/// Downloads the profile picture of a friend linked to Facebook; a friend without Facebook has none.
	/// </summary>
	public class FacebookRequestPicture : ServiceRequest
	{
		private const string c_pictureURL = "https://graph.facebook.com/{0}/picture?type=square";

		private User m_friend;

		public Texture2D Picture { get; private set; }

		public FacebookRequestPicture(User friend)
		{
			m_friend = friend;
		}

		protected override IEnumerator ProcessRequest()
		{
			UserAuthService facebook = m_friend != null ? m_friend.AllAuthServices.Find(auth => auth.Type == AuthType.Facebook) : null;
			if (facebook == null || string.IsNullOrEmpty(facebook.ID))
			{
				yield break;
			}

			WWW www = new WWW(string.Format(c_pictureURL, facebook.ID));
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				Picture = www.texture;
				IsSuccessful = Picture != null;
			}
		}
	}

	/// <summary>
	/// Opens the invite view with a title and message; successful when the view was shown.
	/// </summary>
	public class FacebookInviteFriends : ServiceRequest
	{
		private string m_title;
		private string m_message;

		public FacebookInviteFriends(string title, string message)
		{
			m_title = title;
			m_message = message;
		}

		protected override IEnumerator ProcessRequest()
		{
			IsSuccessful = GetSocial.Instance.CreateSmartInviteView()
				.SetTitle(m_title)
				.SetText(m_message)
				.Show();
			yield break;
		}
	}
}
