// Stand-in for UnityEngine.Debug and UnityEngine.Assertions (Unity engine): writes to the console, no engine.
using System;

namespace UnityEngine
{
	// Log goes to standard output; warnings and errors go to standard error with a prefix.
	public static class Debug
	{
		private static readonly object s_lock = new object();

		public static void Log(object message)
		{
			Write(LogType.Log, ToText(message));
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write(LogType.Log, string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, ToText(message));
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, ToText(message));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write(LogType.Error, string.Format(format, args));
		}

		// Unity prints a null message as "Null".
		private static string ToText(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		private static void Write(LogType type, string text)
		{
			lock (s_lock)
			{
				switch (type)
				{
					case LogType.Log:
						Console.Out.WriteLine(text);
						break;
					case LogType.Warning:
						Console.Error.WriteLine("[Warning] " + text);
						break;
					default:
						Console.Error.WriteLine("[Error] " + text);
						break;
				}
			}
		}
	}
}

namespace UnityEngine.Assertions
{
	// The game only imports this namespace; it calls no Assert member.
	public static class Assert
	{
	}
}
