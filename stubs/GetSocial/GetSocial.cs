// Stand-in for the GetSocial SDK (GetSocial, smart invite view, Facebook invite plugins): there is no service to reach, so
// init succeeds, the registered plugins are the invite providers, and the smart invite view's Show stands in for the
// share sheet: it logs the subject, text, title and image size and reports the view shown.
using System;
using System.Collections.Generic;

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

		private readonly Dictionary<string, IInvitePlugin> m_plugins = new Dictionary<string, IInvitePlugin>();

		private Action<UserPerformedAction, Action<bool>> m_onUserPerformedAction;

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
			m_plugins[providerId] = plugin;
			return true;
		}

		public void Init(Action onSuccess, Action onFailure)
		{
			if (onSuccess != null)
			{
				onSuccess();
			}
		}

		public void SetOnUserPerformedActionListener(Action<UserPerformedAction, Action<bool>> listener)
		{
			m_onUserPerformedAction = listener;
		}

		public string[] GetSupportedInviteProviders()
		{
			return new List<string>(m_plugins.Keys).ToArray();
		}

		public SmartInviteViewBuilder CreateSmartInviteView()
		{
			return new SmartInviteViewBuilder();
		}
	}

	public class SmartInviteViewBuilder
	{
		private string m_subject;
		private string m_text;
		private string m_title;
		private byte[] m_image;

		public SmartInviteViewBuilder SetSubject(string subject)
		{
			m_subject = subject;
			return this;
		}

		public SmartInviteViewBuilder SetText(string text)
		{
			m_text = text;
			return this;
		}

		public SmartInviteViewBuilder SetTitle(string title)
		{
			m_title = title;
			return this;
		}

		public SmartInviteViewBuilder SetImage(byte[] image)
		{
			m_image = image;
			return this;
		}

		public bool Show()
		{
			UnityEngine.Debug.Log("GetSocial invite view: subject \"" + m_subject + "\", text \"" + m_text + "\", title \"" + m_title + "\", image " + (m_image == null ? 0 : m_image.Length) + " bytes");
			return true;
		}
	}
}
