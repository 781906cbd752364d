/*
 * Extends IEventSystemHandler so Unity's ExecuteEvents can dispatch gem pointer-exit data.
 */
using UnityEngine.EventSystems;

public interface IGemExit : IEventSystemHandler
{
	void OnGemExit(PointerEventData data);
}
