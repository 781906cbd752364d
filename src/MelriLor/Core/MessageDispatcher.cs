/*
 * Keeps a list of handlers for each key and, for each entry of a response, calls the ones
 * registered under its key. Registration only appends, so handlers run in the order they were
 * added, and one added twice runs twice; none are ever removed.
 */
global using MessageDispatcher = MelriLor.Core.MessageDispatcher;

using System;
using System.Collections.Generic;

namespace MelriLor.Core
{
	/// <summary>
	/// Hands the entries of a server response to the handlers registered for their keys: a dictionary entry
	/// to a message handler, any value to an object handler.
	/// </summary>
	public class MessageDispatcher : Singleton<MessageDispatcher>
	{
		readonly Dictionary<string, List<Action<IDictionary<string, object>>>> m_messageHandlers = new Dictionary<string, List<Action<IDictionary<string, object>>>>();
		readonly Dictionary<string, List<Action<object>>> m_objectHandlers = new Dictionary<string, List<Action<object>>>();

		public void AddMessageHandler(string key, Action<IDictionary<string, object>> handler)
		{
			List<Action<IDictionary<string, object>>> handlers;
			if (!m_messageHandlers.TryGetValue(key, out handlers))
			{
				handlers = new List<Action<IDictionary<string, object>>>();
				m_messageHandlers[key] = handlers;
			}
			handlers.Add(handler);
		}

		public void AddMessageObjectHandler(string key, Action<object> handler)
		{
			List<Action<object>> handlers;
			if (!m_objectHandlers.TryGetValue(key, out handlers))
			{
				handlers = new List<Action<object>>();
				m_objectHandlers[key] = handlers;
			}
			handlers.Add(handler);
		}

		public void OnMessageReceived(MM.Online.Request request)
		{
			// Iterates a copy of the response entries, so a handler that changes ResponseData does
			// not break the loop.
			foreach (KeyValuePair<string, object> entry in new List<KeyValuePair<string, object>>(request.ResponseData))
			{
				List<Action<object>> objectHandlers;
				// The object handlers for a key run before its message handlers.
				if (m_objectHandlers.TryGetValue(entry.Key, out objectHandlers))
				{
					for (int i = 0; i < objectHandlers.Count; i++)
					{
						objectHandlers[i](entry.Value);
					}
				}
				List<Action<IDictionary<string, object>>> messageHandlers;
				// A value that is not a string-keyed dictionary reaches only the object handlers.
				var message = entry.Value as IDictionary<string, object>;
				if (message != null && m_messageHandlers.TryGetValue(entry.Key, out messageHandlers))
				{
					for (int i = 0; i < messageHandlers.Count; i++)
					{
						messageHandlers[i](message);
					}
				}
			}
		}
	}
}
