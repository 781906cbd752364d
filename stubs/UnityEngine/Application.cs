// Stand-in for UnityEngine.Application (Unity engine): paths under the run's folder, an Android player, always reachable.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		static string Folder(string name)
		{
			string path = Path.Combine(Engine.DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static RuntimePlatform platform
		{
			// This is a fixed value, while Unity reports the platform actually running.
			get { return RuntimePlatform.Android; }
		}

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static string version { get; set; } = "1.0.0";

		public static string identifier { get; set; } = "com.standin.game";

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void OpenURL(string url)
		{
			// Unity opens the URL with the system's handler; this stub only logs it.
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
		{
		}
	}
}
