/*
 * Integer codes for message kinds, grouped in bands: 0 to 3 for display styles, 10 to 12 for
 * commerce, and 100 for custom.
 */
namespace MelriLor.FenbeLio.Services {
	public static class MessageTypes
	{
		public const int MessageTypeBackground = 0;
		public const int MessageTypeInbox = 1;
		public const int MessageTypePopup = 2;
		public const int MessageTypeFullScreen = 3;
		
		public const int MessageTypeSale = 10;
		public const int MessageTypeStore = 11;
		public const int MessageTypeCatalogue = 12;
		
		public const int MessageTypeCustom = 100;
	}
}
