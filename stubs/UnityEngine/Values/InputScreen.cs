// Stand-in for UnityEngine.Input, Touch, Screen, TouchScreenKeyboard, Gizmos and Social (Unity engine): no device, no display, no platform services.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// There is no device: nothing is pressed, the pointer rests at (0, 0, 0) and no touch is down.
	public static class Input
	{
		public static bool touchSupported { get { return false; } }
		public static int touchCount { get { return 0; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool anyKeyDown { get { return false; } }

		// With no touch down every index is out of range, as in Unity.
		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}
	}

	// A portrait phone screen of 1080 x 1920 pixels at 480 dots per inch.
	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static float dpi { get { return 480f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	// The game only holds a reference to one; no keyboard is ever opened.
	public class TouchScreenKeyboard
	{
	}

	// Nothing is drawn; colour and matrix are kept so they read back.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}
	}

	// No platform services: the local user is never signed in.
	public static class Social
	{
		private sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get { return false; } }
		}

		private static readonly ILocalUser s_localUser = new LocalUser();

		public static ILocalUser localUser { get { return s_localUser; } }

		public static void ShowAchievementsUI()
		{
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
	}
}
