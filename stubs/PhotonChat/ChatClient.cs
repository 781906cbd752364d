// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat, ExitGames.Client.Photon.DebugLevel): a local chat server inside the process; every ChatClient connects to it, and messages, private messages and friends' status reach the other clients on their next Service().
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public enum DebugLevel : byte
	{
		OFF = 0,
		ERROR = 1,
		WARNING = 2,
		INFO = 3,
		ALL = 5
	}
}

namespace ExitGames.Client.Photon.Chat
{
	public enum ChatState
	{
		Uninitialized,
		ConnectingToNameServer,
		ConnectedToNameServer,
		Authenticating,
		Authenticated,
		DisconnectingFromNameServer,
		ConnectingToFrontEnd,
		ConnectedToFrontEnd,
		DisconnectingFromFrontEnd,
		QueueingRequest,
		Disconnecting,
		Disconnected
	}

	public static class ChatUserStatus
	{
		public const int Offline = 0;
		public const int Invisible = 1;
		public const int Online = 2;
		public const int Away = 3;
		public const int DND = 4;
		public const int LFG = 5;
		public const int Playing = 6;
	}

	public class AuthenticationValues
	{
		public AuthenticationValues()
		{
		}

		public AuthenticationValues(string userId)
		{
			UserId = userId;
		}

		public string UserId { get; set; }
	}

	public interface IChatClientListener
	{
		void DebugReturn(DebugLevel level, string message);

		void OnDisconnected();

		void OnConnected();

		void OnChatStateChange(ChatState state);

		void OnGetMessages(string channelName, string[] senders, object[] messages);

		void OnPrivateMessage(string sender, object message, string channelName);

		void OnSubscribed(string[] channels, bool[] results);

		void OnUnsubscribed(string[] channels);

		void OnStatusUpdate(string user, int status, bool gotMessage, object message);
	}

	public class ChatChannel
	{
		public readonly string Name;
		public readonly List<string> Senders = new List<string>();
		public readonly List<object> Messages = new List<object>();
		public int MessageLimit;

		public ChatChannel(string name)
		{
			Name = name;
		}

		public void Add(string[] senders, object[] messages)
		{
			Senders.AddRange(senders);
			Messages.AddRange(messages);
			if (MessageLimit > 0 && Messages.Count > MessageLimit)
			{
				int excess = Messages.Count - MessageLimit;
				Senders.RemoveRange(0, excess);
				Messages.RemoveRange(0, excess);
			}
		}
	}

	public class ChatClient
	{
		private const int c_serverHistoryLength = 100;

		private static readonly List<ChatClient> s_connected = new List<ChatClient>();
		private static readonly Dictionary<string, ChatChannel> s_history = new Dictionary<string, ChatChannel>();

		private readonly IChatClientListener m_listener;
		private readonly List<Action> m_pending = new List<Action>();
		private readonly HashSet<string> m_friends = new HashSet<string>();
		private int m_status = ChatUserStatus.Offline;
		private object m_statusMessage;

		public ChatClient(IChatClientListener listener)
		{
			m_listener = listener;
			State = ChatState.Uninitialized;
			PublicChannels = new Dictionary<string, ChatChannel>();
		}

		public ChatState State { get; private set; }
		public string UserId { get; private set; }
		public int MessageLimit { get; set; }
		public Dictionary<string, ChatChannel> PublicChannels { get; private set; }

		private bool CanChat
		{
			get { return State == ChatState.ConnectedToFrontEnd; }
		}

		/// <summary>
		/// appId and appVersion are ignored and there is no name server or authentication step: the
		/// state goes from ConnectingToFrontEnd to ConnectedToFrontEnd on the next Service(), with
		/// one OnChatStateChange.
		/// </summary>
		public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
		{
			if (State != ChatState.Uninitialized && State != ChatState.Disconnected)
			{
				return false;
			}

			UserId = authValues != null ? authValues.UserId : null;
			State = ChatState.ConnectingToFrontEnd;
			m_pending.Add(() =>
			{
				State = ChatState.ConnectedToFrontEnd;
				PublicChannels.Clear();
				m_status = ChatUserStatus.Online;
				m_statusMessage = null;
				s_connected.Add(this);
				m_listener.OnChatStateChange(State);
				m_listener.OnConnected();
			});
			return true;
		}

		public void Service()
		{
			while (m_pending.Count > 0)
			{
				Action next = m_pending[0];
				m_pending.RemoveAt(0);
				next();
			}
		}

		public void Disconnect()
		{
			if (State == ChatState.Uninitialized || State == ChatState.Disconnected)
			{
				return;
			}

			bool wasConnected = s_connected.Remove(this);
			State = ChatState.Disconnected;
			m_pending.Clear();
			if (wasConnected)
			{
				SendStatus(ChatUserStatus.Offline, null, false);
			}
			m_pending.Add(() =>
			{
				m_listener.OnChatStateChange(ChatState.Disconnected);
				m_listener.OnDisconnected();
			});
		}

		public bool Subscribe(string[] channels, int messagesFromHistory)
		{
			if (!CanChat || channels == null || channels.Length == 0)
			{
				return false;
			}

			// Every channel is reported subscribed, since there is no server here to refuse one.
			bool[] results = new bool[channels.Length];
			for (int i = 0; i < channels.Length; i++)
			{
				results[i] = true;
				if (!PublicChannels.ContainsKey(channels[i]))
				{
					PublicChannels[channels[i]] = new ChatChannel(channels[i]) { MessageLimit = MessageLimit };
				}
			}
			m_pending.Add(() => m_listener.OnSubscribed(channels, results));

			foreach (string name in channels)
			{
				ChatChannel history;
				if (messagesFromHistory != 0 && s_history.TryGetValue(name, out history) && history.Messages.Count > 0)
				{
					int count = messagesFromHistory < 0 ? history.Messages.Count : Math.Min(messagesFromHistory, history.Messages.Count);
					int start = history.Messages.Count - count;
					Deliver(name, history.Senders.GetRange(start, count).ToArray(), history.Messages.GetRange(start, count).ToArray());
				}
			}
			return true;
		}

		public bool PublishMessage(string channelName, object message)
		{
			if (!CanChat || !PublicChannels.ContainsKey(channelName))
			{
				return false;
			}

			ChatChannel history;
			if (!s_history.TryGetValue(channelName, out history))
			{
				history = new ChatChannel(channelName) { MessageLimit = c_serverHistoryLength };
				s_history[channelName] = history;
			}
			history.Add(new[] { UserId }, new[] { message });

			foreach (ChatClient client in s_connected)
			{
				if (client.PublicChannels.ContainsKey(channelName))
				{
					client.Deliver(channelName, new[] { UserId }, new[] { message });
				}
			}
			return true;
		}

		public bool SendPrivateMessage(string target, object message)
		{
			if (!CanChat || string.IsNullOrEmpty(target))
			{
				return false;
			}

			string sender = UserId;
			string channelName = sender + ":" + target;
			foreach (ChatClient client in s_connected)
			{
				if (client.UserId == target || client == this)
				{
					client.m_pending.Add(() => client.m_listener.OnPrivateMessage(sender, message, channelName));
				}
			}
			return true;
		}

		public bool AddFriends(string[] friends)
		{
			if (!CanChat || friends == null)
			{
				return false;
			}

			foreach (string friend in friends)
			{
				if (m_friends.Add(friend))
				{
					ChatClient online = s_connected.Find(c => c.UserId == friend);
					if (online != null && online.m_status != ChatUserStatus.Offline)
					{
						int status = online.m_status;
						object statusMessage = online.m_statusMessage;
						m_pending.Add(() => m_listener.OnStatusUpdate(friend, status, true, statusMessage));
					}
				}
			}
			return true;
		}

		public bool RemoveFriends(string[] friends)
		{
			if (!CanChat || friends == null)
			{
				return false;
			}

			foreach (string friend in friends)
			{
				m_friends.Remove(friend);
			}
			return true;
		}

		public bool SetOnlineStatus(int status, object message)
		{
			if (!CanChat)
			{
				return false;
			}

			m_status = status;
			m_statusMessage = message;
			SendStatus(status, message, true);
			return true;
		}

		private void Deliver(string channelName, string[] senders, object[] messages)
		{
			m_pending.Add(() =>
			{
				ChatChannel channel;
				if (PublicChannels.TryGetValue(channelName, out channel))
				{
					channel.Add(senders, messages);
					m_listener.OnGetMessages(channelName, senders, messages);
				}
			});
		}

		private void SendStatus(int status, object message, bool gotMessage)
		{
			string user = UserId;
			foreach (ChatClient client in s_connected)
			{
				if (client != this && client.m_friends.Contains(user))
				{
					ChatClient receiver = client;
					receiver.m_pending.Add(() => receiver.m_listener.OnStatusUpdate(user, status, gotMessage, message));
				}
			}
		}
	}
}
