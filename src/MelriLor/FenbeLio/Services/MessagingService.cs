/*
 * Keeps the user's inbox in AllMessages. RefreshMessages replaces it from the backend's reply, and
 * MarkMessageRead removes a message once the backend accepts it. Both calls send the current user
 * from UserService, which is fetched in Start. Each completes its operation before calling the
 * optional callback.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio.Services
{
	/// <summary>
	/// The user's inbox on the backend.
	/// </summary>
	public class MessagingService : OnlineService, IMessageMarkReadService
	{
		private UserService m_userService;

		protected override string ServiceURLName { get { return "messaging"; } }
		protected override string ServiceVersionString { get { return "v1"; } }

		public List<Message> AllMessages { get; private set; }

		public MessagingService()
		{
			this.AllMessages = new List<Message>();
		}

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			this.m_userService = serviceManager.GetService<UserService>();
		}

		public AsyncFenbeLioOperation<List<Message>> RefreshMessages(Action<List<Message>> messagesReceived)
		{
			Request request = new Request(this.GetServiceURL("inbox"), this.m_userService.CurrentUser);
			AsyncFenbeLioOperation<List<Message>> op = new AsyncFenbeLioOperation<List<Message>>(request);
			request.SetCompleteCallback((r) =>
			{
				IList<object> messages;
				// IsSuccessful is checked first, so ResponseData, which is null after a timeout,
				// is never read for a failed request.
				if (r.IsSuccessful && r.ResponseData.TryGetTypedValue("messages", out messages))
				{
					List<Message> all = new List<Message>();
					foreach (object item in messages)
					{
						// Entries that are not objects, or that lack a guid, are skipped.
						Message message = item is IDictionary<string, object> ? Message.CreateFromDataTree((IDictionary<string, object>)item) : null;
						if (message != null)
						{
							all.Add(message);
						}
					}

					// The list is replaced rather than changed in place, so a list handed out
					// earlier keeps the old messages.
					this.AllMessages = all;
				}

				// On failure the previous list is handed back unchanged. Whether the refresh
				// worked has to be read from IsSuccessful.
				op.Complete(this.AllMessages);
				if (messagesReceived != null)
				{
					messagesReceived(this.AllMessages);
				}
			});
			this.m_requestManager.SendRequest(request);
			return op;
		}

		public AsyncFenbeLioOperation<bool> MarkMessageRead(Message m, Action<bool, int, Message.MessageRecipientType> messageMarkedRead = null)
		{
			Request request = new Request(this.GetServiceURL("read"), this.m_userService.CurrentUser);
			AsyncFenbeLioOperation<bool> op = new AsyncFenbeLioOperation<bool>(request);
			request.SetArgument("guid", m.GUID);
			request.SetCompleteCallback((r) =>
			{
				if (r.IsSuccessful)
				{
					// Message does not override equality, so only the same instance held in
					// AllMessages is removed; a copy taken from an older list stays.
					this.AllMessages.Remove(m);
				}

				op.Complete(r.IsSuccessful);
				if (messageMarkedRead != null)
				{
					messageMarkedRead(r.IsSuccessful, m.Type, m.RecipientType);
				}
			});
			this.m_requestManager.SendRequest(request);
			return op;
		}
	}
}
