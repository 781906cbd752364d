/*
 * The global alias lets every file call these static methods without a using. Each method runs its
 * text through Format and then hands it to one of the Unity console calls.
 */
global using Log = MelriLor.Core.Log;

namespace MelriLor.Core
{
	/// <summary>
	/// The game's logger: each call formats its message only when arguments are given, then writes through
	/// UnityEngine.Debug; the coloured variants tag the line for the console.
	/// </summary>
	public static class Log
	{
		public static void Debug(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void Info(string format, params object[] args)
		{
			UnityEngine.Debug.Log(Format(format, args));
		}

		public static void Warning(string format, params object[] args)
		{
			UnityEngine.Debug.LogWarning(Format(format, args));
		}

		public static void Error(string format, params object[] args)
		{
			UnityEngine.Debug.LogError(Format(format, args));
		}

		public static void DebugRed(string format, params object[] args)
		{
			Coloured("red", format, args);
		}

		public static void DebugGreen(string format, params object[] args)
		{
			Coloured("green", format, args);
		}

		public static void DebugBlue(string format, params object[] args)
		{
			Coloured("blue", format, args);
		}

		public static void DebugYellow(string format, params object[] args)
		{
			Coloured("yellow", format, args);
		}

		/// <summary>
		/// Wraps the formatted text in a rich-text colour tag. For example, DebugRed("hp {0}", 5)
		/// logs "&lt;color=red&gt;hp 5&lt;/color&gt;", which the console shows in red.
		/// </summary>
		static void Coloured(string colour, string format, object[] args)
		{
			UnityEngine.Debug.Log("<color=" + colour + ">" + Format(format, args) + "</color>");
		}

		static string Format(string format, object[] args)
		{
			// With no arguments the text is logged as given, so braces in a plain message such as
			// "{x}" do not throw a FormatException.
			return args == null || args.Length == 0 ? format : string.Format(format, args);
		}
	}
}
