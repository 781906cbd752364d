/*
 * Scene state for a single window. On load it finds the first root Window, links it to the owning
 * state's machine, caches its animator and registers it. Entry shows the window, and exit hides it
 * and waits for its animator to stop before the scene is released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Window Scene")]
public class WindowStateBehaviour : SceneStateBehaviour, IAnimator
{
	public Animator Animator
	{
		get
		{
			return m_windowAnimator;
		}
	}
	protected Animator m_windowAnimator;
	protected Window m_windowScene;

	public override IEnumerator Load()
	{
		yield return base.Load();
		
		// Cached across loads; Unload clears the cache so a reloaded scene is searched again.
		if(!m_windowScene)
		{
			foreach(var gameObject in m_scene.GetRootGameObjects())
			{
				var window = gameObject.GetComponent<Window>();
				if (window)
				{
					// m_state is inherited; without one, the window gets no flow.
					window.WindowFlow = m_state ? m_state.Machine : null;
					m_windowAnimator = window.Animator;

					m_windowScene = window;
					break;
				}
			}
		}

		if (m_windowScene)
			SceneSingleton<WindowManager>.Instance.Register(m_windowScene);
	}

	public override IEnumerator Unload()
	{
		if(m_windowScene)
			SceneSingleton<WindowManager>.Instance.Unregister(m_windowScene);

		m_windowScene = null;
		m_windowAnimator = null;
		yield return base.Unload();
	}

	public override IEnumerator Enter()
	{
		yield return base.Enter();
		if(m_windowScene)
			WindowManager.Show(m_windowScene);
	}

	public override IEnumerator Exit()
	{
		if(m_windowScene)
		{
			WindowManager.Hide(m_windowScene, true);
			var animator = m_windowScene.Animator;
			// Waits until the animator is missing or disabled, so the scene is not released while
			// the animator is still running.
			yield return new WaitWhile(() =>
			{
				return animator != null && animator.enabled;
			});
		}
		yield return base.Exit();
	}
}
