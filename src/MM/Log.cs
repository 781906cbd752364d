/*
 * Static wrappers that hand the format string and argument array unchanged to the core logger, one
 * method per level and debug colour.
 */
namespace MM
{
	/// <summary>
	/// The MM name of the game's logger; every call goes to MelriLor.Core.Log.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// args is forwarded as the same array, so formatting happens in the core logger.
		/// </summary>
		public static void Debug(string format, params object[] args)
		{
			MelriLor.Core.Log.Debug(format, args);
		}

		public static void Info(string format, params object[] args)
		{
			MelriLor.Core.Log.Info(format, args);
		}

		public static void Warning(string format, params object[] args)
		{
			MelriLor.Core.Log.Warning(format, args);
		}

		public static void Error(string format, params object[] args)
		{
			MelriLor.Core.Log.Error(format, args);
		}

		/// <summary>
		/// The colour variants only choose which core DebugX method receives the message.
		/// </summary>
		public static void DebugRed(string format, params object[] args)
		{
			MelriLor.Core.Log.DebugRed(format, args);
		}

		public static void DebugGreen(string format, params object[] args)
		{
			MelriLor.Core.Log.DebugGreen(format, args);
		}

		public static void DebugBlue(string format, params object[] args)
		{
			MelriLor.Core.Log.DebugBlue(format, args);
		}

		public static void DebugYellow(string format, params object[] args)
		{
			MelriLor.Core.Log.DebugYellow(format, args);
		}
	}
}
