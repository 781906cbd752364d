/*
 * Relays each OnKeyValueChanged call to whatever handlers are attached to the static
 * OnKeyValueChangedEvent.
 */
using UnityEngine;

public class CloudNotifications : MonoBehaviour
{
	public static System.Action<string> OnKeyValueChangedEvent;

	public void OnKeyValueChanged(string key)
	{
		if (OnKeyValueChangedEvent != null)
		{
			OnKeyValueChangedEvent(key);
		}
	}
}
