/*
 * Extends IEventSystemHandler so Unity's ExecuteEvents can dispatch gem pointer-down data.
 */
using UnityEngine.EventSystems;

public interface IGemDown : IEventSystemHandler
{
	void OnGemDown(PointerEventData data);
}
