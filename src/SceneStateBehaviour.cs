/*
 * Reference-counted scene state: each Load adds a reference and loads the scene if needed, and
 * each Unload removes one and unloads the scene only at zero. Enter loads the scene, then runs
 * Load on each root object's ISceneLoader in turn. Exit runs their Unload before releasing the
 * scene. A scene that was the active scene at the first Load is never unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "States/Scene")]
public class SceneStateBehaviour : StateBehaviour, IEnterable
{
	[SerializeField]
	protected string m_sceneName;
	[SerializeField]
	private bool m_setActive;
	[SerializeField]
	private LoadSceneMode m_loadMode = LoadSceneMode.Additive;

	protected Scene m_scene;
	/// <summary>
	/// Example: two Loads raise the count to 2. The first Unload leaves the scene loaded at 1, and
	/// the second reaches 0 and unloads it.
	/// </summary>
	protected int m_referenceCount;
	/// <summary>
	/// True when the scene was already the active scene at the first Load, so it is never unloaded.
	/// </summary>
	private bool m_isMainScene;

	private void OnEnable()
	{
		m_scene = SceneManager.GetSceneByName(m_sceneName);
		m_referenceCount = 0;
		m_isMainScene = false;
	}

	public virtual IEnumerator Load()
	{
		m_referenceCount++;
		if (m_referenceCount == 1)
		{
			m_isMainScene = m_scene == SceneManager.GetActiveScene();
		}

		// The active scene is never loaded again, whether or not it was recorded as the main
		// scene.
		if (m_scene == SceneManager.GetActiveScene())
		{
			//main scene, already loaded!
			yield break;
		}

		if (!m_scene.isLoaded)
		{
			yield return SceneManager.LoadSceneAsync(m_sceneName, m_loadMode);
			// The handle taken before loading does not describe the newly loaded scene, so it is
			// looked up again.
			m_scene = SceneManager.GetSceneByName(m_sceneName);
			if(m_setActive)
			{
				SceneManager.SetActiveScene(m_scene);
			}
		}
	}

	public virtual IEnumerator Unload()
	{
		m_referenceCount--;

		if (!m_isMainScene && m_scene.isLoaded && m_referenceCount == 0)
		{
			yield return	SceneManager.UnloadScene(m_scene.buildIndex);
		}
	}

	public virtual IEnumerator Enter()
	{
		yield return Load();
		var roots = m_scene.GetRootGameObjects();
		for (int i = 0; i < roots.Length; i++)
		{
			GameObject go = roots[i];

			// Skips root objects that have been destroyed.
			if (!go)
				continue;

			var loader = go.GetComponent<ISceneLoader>();
			if (loader != null)
			{
				yield return loader.Load();
			}
		}
	}

	public override IEnumerator Exit()
	{
		var roots = m_scene.GetRootGameObjects();
		for (int i = 0; i < roots.Length; i++)
		{
			GameObject go = roots[i];

			if (!go)
				continue;

			var loader = go.GetComponent<ISceneLoader>();
			if (loader != null)
			{
				yield return loader.Unload();
			}
		}
		yield return Unload();
	}
}

public interface ISceneLoader
{
	IEnumerator Load();
	IEnumerator Unload();
}
