/*
 * Phase state that enters one main scene behaviour and then loads a list of extra scenes, at most
 * once until Exit. Exit unloads the extra scenes before exiting the main one. It then clears
 * m_loaded, so the next Enter loads the extra scenes again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Phase")]
public class PhaseStateBehaviour : StateBehaviour, IEnterable
{
	[SerializeField]
	SceneStateBehaviour	m_scene;
	[SerializeField]
	List<SceneStateBehaviour> Scenes;

	bool m_loaded;

	private void OnEnable()
	{
		m_loaded = false;
	}

	public IEnumerator Preload()
	{
		if(!m_loaded)
		{
			for(int i = 0; i < Scenes.Count; i++)
			{
				yield return Scenes[i].Load();
			}

			m_loaded = true;
		}
	}

	public IEnumerator Enter()
	{
		if(m_scene)
		{
			yield return m_scene.Enter();
		}

		yield return Preload();
	}

	public override IEnumerator Exit()
	{
		for(int i = 0; i < Scenes.Count; i++)
		{
			yield return Scenes[i].Unload();
		}

		if (m_scene)
		{
			yield return m_scene.Exit();
		}

		m_loaded = false;
	}
}
