using UnityEngine;

namespace MelriLor.Analytics.Legacy
{
	/// <summary>
	/// Reports achievements to the platform's game service; with no player signed in there is nothing to send.
	/// </summary>
	public class AchievementsReporter : MonoBehaviour
	{
	}
}
