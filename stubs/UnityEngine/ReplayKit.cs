// Stand-in for UnityEngine.Apple.ReplayKit.ReplayKit (Unity, iOS screen recording): not available here, so nothing records.
namespace UnityEngine.Apple.ReplayKit
{
	public static class ReplayKit
	{
		public static bool APIAvailable { get { return false; } }
		public static bool recordingAvailable { get { return false; } }
		public static bool isRecording { get { return false; } }
		public static string lastError { get { return "ReplayKit is not available"; } }

		public static bool StartRecording(bool enableMicrophone = false)
		{
			return false;
		}

		public static bool StopRecording()
		{
			return false;
		}

		public static bool Preview()
		{
			return false;
		}

		public static bool Discard()
		{
			return false;
		}
	}
}
