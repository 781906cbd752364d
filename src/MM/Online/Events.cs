/*
 * Static factories for the event requests: refreshing events or one event's status, entering and
 * exiting an event map, starting and finishing a map node, collecting a reward and buying an
 * offer. Each forwards its arguments to the matching constructor and returns the new request.
 */
using MM.Online.Models;
using Definitions;

namespace MM.Online
{
	static public class Events
	{
		public static RefreshEvents RefreshFenbeLioEvents()
		{
			return new RefreshEvents();
		}
		
		public static RefreshEventStatus RefreshEventStatus(int eventID)
		{
			return new RefreshEventStatus(eventID);
		}
		
		public static MapEventEnterMap EnterMap(int eventID)
		{
			return new MapEventEnterMap(eventID);
		}
		
		public static MapEventExitMap ExitMap(int eventID)
		{
			return new MapEventExitMap(eventID);
		}
		
		public static MapEventNodeStart NodeStart(int eventID, MapNode node)
		{
			return new MapEventNodeStart(eventID, node);
		}
		
		public static MapEventNodeFinish NodeFinish(int eventID, MapNode node)
		{
			return new MapEventNodeFinish(eventID, node);
		}
		
		public static MapEventCollectReward CollectReward(int eventID)
		{
			return new MapEventCollectReward(eventID);
		}
		
		public static MapEventPurchaseOffer PurchaseOffer(int eventID)
		{
			return new MapEventPurchaseOffer(eventID);
		}
	}
}
