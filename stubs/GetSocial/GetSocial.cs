// Stand-in for the GetSocial SDK (GetSocial, smart invite view, Facebook invite plugins): reaches no service, so init fails and no invite or share is done.
using System;

namespace GetSocialSdk.Core
{
	public interface IInvitePlugin
	{
	}

	public class FacebookInvitePlugin : IInvitePlugin
	{
	}

	public class FacebookMessengerInvitePlugin : IInvitePlugin
	{
	}

	public class GetSocial
	{
		public enum UserPerformedAction
		{
			Invite,
			ShareActivity
		}

		private static GetSocial s_instance;

		public static GetSocial Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new GetSocial();
				}
				return s_instance;
			}
		}

		public bool RegisterPlugin(string providerId, IInvitePlugin plugin)
		{
			return false;
		}

		public void Init(Action onSuccess, Action onFailure)
		{
			if (onFailure != null)
			{
				onFailure();
			}
		}

		public void SetOnUserPerformedActionListener(Action<UserPerformedAction, Action<bool>> listener)
		{
		}

		public string[] GetSupportedInviteProviders()
		{
			return new string[0];
		}

		public SmartInviteViewBuilder CreateSmartInviteView()
		{
			return new SmartInviteViewBuilder();
		}
	}

	public class SmartInviteViewBuilder
	{
		public SmartInviteViewBuilder SetSubject(string subject)
		{
			return this;
		}

		public SmartInviteViewBuilder SetText(string text)
		{
			return this;
		}

		public SmartInviteViewBuilder SetTitle(string title)
		{
			return this;
		}

		public SmartInviteViewBuilder SetImage(byte[] image)
		{
			return this;
		}

		public bool Show()
		{
			return false;
		}
	}
}
