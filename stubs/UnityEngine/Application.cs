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

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		static string Folder(string name)
		{
			string path = Path.Combine(Engine.DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string version { get; set; } = "1.0.0";

		public static string identifier { get; set; } = "com.standin.game";

		public static string bundleIdentifier
		{
			get { return identifier; }
		}

		public static string unityVersion
		{
			get { return "2017.4.0f1"; }
		}

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static int targetFrameRate { get; set; } = 60;

		public static bool runInBackground { get; set; }

		public static event Action<string, string, LogType> logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static void OpenURL(string url)
		{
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
