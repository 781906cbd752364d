using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;

namespace MelriLor.Store
{
	/// <summary>
	/// Picks the sale, store and catalogue messages out of the inbox after each refresh.
	/// </summary>
	public class StoreMessaging : Singleton<StoreMessaging>
	{
		private List<Message> m_storeMessages = new List<Message>();

		public void ProcessStoreMessages()
		{
			MessagingService service = CoreObjectManager.ServiceManager.GetService<MessagingService>();
			this.m_storeMessages = service.AllMessages.FindAll(m => m.Type == MessageTypes.MessageTypeSale || m.Type == MessageTypes.MessageTypeStore || m.Type == MessageTypes.MessageTypeCatalogue);
		}
	}
}
