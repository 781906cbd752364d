/*
 * Extends IEventSystemHandler so Unity's ExecuteEvents can dispatch gem pointer-enter data.
 */
using UnityEngine.EventSystems;

public interface IGemEnter : IEventSystemHandler
{
	void OnGemEnter(PointerEventData data);
}
