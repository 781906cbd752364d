/*
 * Extends IEventSystemHandler so Unity's ExecuteEvents can dispatch gem pointer-up data.
 */
using UnityEngine.EventSystems;

public interface IGemUp : IEventSystemHandler
{
	void OnGemUp(PointerEventData data);
}
