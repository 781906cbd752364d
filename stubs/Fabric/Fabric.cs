// Stand-in for the Fabric audio middleware (FabricManager, EventManager, EventAction): plays nothing, keeps the event names it was given.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventAction
	{
		PlaySound,
		StopSound,
		SetSwitch
	}

	public class FabricManager : MonoBehaviour
	{
		private static FabricManager s_instance;

		public static FabricManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<FabricManager>();
					if (s_instance == null)
					{
						GameObject go = new GameObject("FabricManager");
						DontDestroyOnLoad(go);
						s_instance = go.AddComponent<FabricManager>();
					}
				}
				return s_instance;
			}
		}
	}

	public class EventManager : MonoBehaviour
	{
		private static EventManager s_instance;

		public List<string> _eventList = new List<string>();

		public static EventManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = FindObjectOfType<EventManager>();
					if (s_instance == null)
					{
						s_instance = FabricManager.Instance.gameObject.AddComponent<EventManager>();
					}
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Ignores the action, parameter and game object and sounds nothing; the return only says
		/// whether the name was added through AddEventNames.
		/// </summary>
		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			return _eventList.Contains(eventName);
		}

		public void AddEventNames(string[] eventNames)
		{
			foreach (string eventName in eventNames)
			{
				if (!_eventList.Contains(eventName))
				{
					_eventList.Add(eventName);
				}
			}
		}

		public void RemoveEventNames(string[] eventNames)
		{
			foreach (string eventName in eventNames)
			{
				_eventList.Remove(eventName);
			}
		}
	}
}
