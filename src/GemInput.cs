/*
 * Turns Unity pointer events on a gem into custom gem events. Each pointer handler sends the
 * matching IGem interface call up this GameObject's hierarchy through
 * ExecuteEvents.ExecuteHierarchy. The static properties supply adapters that check the event data
 * is PointerEventData before calling the handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GemInput : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler
{
	private static void ExecuteEnter(IGemEnter handler, BaseEventData eventData)
	{
		// ValidateEventData casts the base event data to PointerEventData and throws if it is any
		// other type.
		handler.OnGemEnter(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
	}
	private static void ExecuteExit(IGemExit handler, BaseEventData eventData)
	{
		handler.OnGemExit(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
	}
	private static void ExecuteUp(IGemUp handler, BaseEventData eventData)
	{
		handler.OnGemUp(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
	}
	private static void ExecuteDown(IGemDown handler, BaseEventData eventData)
	{
		handler.OnGemDown(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
	}
	public static ExecuteEvents.EventFunction<IGemEnter> gemEnterHandler
	{
		get
		{
			// Each get builds a new delegate from the private adapter.
			return GemInput.ExecuteEnter;
		}
	}
	public static ExecuteEvents.EventFunction<IGemExit> gemExitHandler
	{
		get
		{
			return GemInput.ExecuteExit;
		}
	}
	public static ExecuteEvents.EventFunction<IGemUp> gemUpHandler
	{
		get
		{
			return GemInput.ExecuteUp;
		}
	}
	public static ExecuteEvents.EventFunction<IGemDown> gemDownHandler
	{
		get
		{
			return GemInput.ExecuteDown;
		}
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
		// ExecuteHierarchy starts at this object and climbs through its parents, running the
		// handler on the first one that implements the interface, so a parent object can receive
		// input from a child gem.
		ExecuteEvents.ExecuteHierarchy<IGemEnter>(base.gameObject, eventData, GemInput.gemEnterHandler);
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		ExecuteEvents.ExecuteHierarchy<IGemExit>(base.gameObject, eventData, GemInput.gemExitHandler);
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		ExecuteEvents.ExecuteHierarchy<IGemUp>(base.gameObject, eventData, GemInput.gemUpHandler);
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		ExecuteEvents.ExecuteHierarchy<IGemDown>(base.gameObject, eventData, GemInput.gemDownHandler);
	}
}
