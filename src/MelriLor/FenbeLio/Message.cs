/*
 * An inbox message built from a backend data tree. Only the guid is required; missing fields
 * default to zero, no expiry, a user recipient and empty data. MarkMessageRead goes through the
 * MessagingService of the global service manager.
 */
using System;
using System.Collections.Generic;

namespace MelriLor.FenbeLio
{
	/// <summary>
	/// An inbox message from the messaging service.
	/// </summary>
	public class Message
	{
		public enum MessageRecipientType
		{
			User,
			Game
		}

		public string GUID;
		public int Type;
		public int EventID;
		public DateTime ExpiryTime;
		public MessageRecipientType RecipientType;
		public IDictionary<string, object> Data;

		public AsyncFenbeLioOperation<bool> MarkMessageRead()
		{
			// Depends on CoreObjectManager.ServiceManager having been set by a FenbeLioManager
			// that has woken; without one this throws.
			return CoreObjectManager.ServiceManager.GetService<Services.MessagingService>().MarkMessageRead(this);
		}

		public static Message CreateFromDataTree(IDictionary<string, object> data)
		{
			Message message = new Message();
			// A null tree also ends here, because the extension method returns false for a null
			// dictionary.
			if (!data.TryGetTypedValue("guid", out message.GUID))
			{
				return null;
			}

			long expiry;
			string recipient;
			IDictionary<string, object> payload;
			data.TryGetTypedValue("type", out message.Type);
			data.TryGetTypedValue("event_id", out message.EventID);
			message.ExpiryTime = data.TryGetTypedValue("expires", out expiry) ? expiry.EpochTimeToUTCTime() : DateTime.MaxValue;
			// Only the exact string "game" selects Game. Any other value, or a missing one, means
			// User.
			message.RecipientType = data.TryGetTypedValue("recipient", out recipient) && recipient == "game" ? MessageRecipientType.Game : MessageRecipientType.User;
			message.Data = data.TryGetTypedValue("data", out payload) ? payload : new Dictionary<string, object>();
			return message;
		}
	}
}
