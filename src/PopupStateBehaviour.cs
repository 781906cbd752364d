/*
 * Scene state that, on load, registers each root object carrying a Window with the WindowManager.
 * On unload it unregisters those windows before the base unload, while the scene is still loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "States/Popup Scene")]
public class PopupStateBehaviour : SceneStateBehaviour
{
	List<Window> m_windowList = new List<Window>();

	public override IEnumerator Load()
	{
		yield return base.Load();
		// Rebuilt on each load so the list matches the scene's current root objects.
		m_windowList.Clear();
		var objects = m_scene.GetRootGameObjects();
		for(int i = 0; i < objects.Length; i++)
		{
			var go = objects[i];
			var window = go.GetComponent<Window>();
			if (window)
			{
				m_windowList.Add(window);
			}
		}

		foreach(var window in m_windowList)
		{
			SceneSingleton<WindowManager>.Instance.Register(window);
		}
	}

	public override IEnumerator Unload()
	{
		foreach(var window in m_windowList)
		{
			SceneSingleton<WindowManager>.Instance.Unregister(window);
		}
		m_windowList.Clear();
		yield return base.Unload();
	}
}
