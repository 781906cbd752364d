/*
 * On enable, points the window manager at this screen's camera, may jump straight to the alliance
 * hub, then reports the scene as loaded.
 */
using MelriLor.Core;
using UnityEngine;

public class AllianceBaseScreen : MonoBehaviour
{
	[SerializeField]
	private Camera m_allianceCamera;

	private void OnEnable()
	{
		SceneSingleton<WindowManager>.Instance.Camera = m_allianceCamera;
		// The hub is only triggered when the gacha was opened from the map and the player is
		// logged into an alliance.
		if (GachaPortal.OpenGachaFromMap && Singleton<PlayerState>.Instance.Alliance.IsLoggedIn)
		{
			Singleton<WindowFlow>.Instance.Trigger("AllianceHub");
		}
		SceneSingleton<BootLoader>.Instance.Loaded();
	}
}
