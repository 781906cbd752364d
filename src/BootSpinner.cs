/*
 * Fills the loading screen with a prefab from Resources/LoadingScreens, cycling through Prefabs
 * from a random start, or with a versus intro when entering a first battle. Show returns whether
 * the versus intro was chosen; Hide clears the container again, optionally after the intro's exit
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Definitions;

public class BootSpinner : MonoBehaviour
{
    public GameObject Container;
	public PrefabResourceObject LoadingVsPrefab;
    public List<PrefabResourceObject> Prefabs;
    public Image BlackBG;

    private Object m_currentInstance;
    private LoadingVsIntroHandler m_loadingVsIntroHandler;
    private int m_currentIndex;

    private void Awake()
    {
        // Random start index; Show then steps through the list in order, wrapping to 0.
        m_currentIndex = Random.Range(0, Prefabs.Count);
    }

	public bool Show( bool enteringBattle )
	{
		this.Container.DestroyChildren();
		this.gameObject.SetActive( true );

		if ( NUF.FirstBattle() && BattleContext.Exists && enteringBattle ) {
			m_currentInstance =  Resources.Load("LoadingScreens/" + LoadingVsPrefab.ResourceName);
			GameObject go = Instantiate(m_currentInstance) as GameObject;
            go.transform.SetParent( Container.transform, false );
			m_loadingVsIntroHandler = go.GetComponent<LoadingVsIntroHandler>();
            BlackBG.enabled = false;
			return true;
		}

        m_currentInstance = Resources.Load("LoadingScreens/" + Prefabs[m_currentIndex].ResourceName);

		// A missing resource leaves the black background visible and does not advance the index.
		if (m_currentInstance == null)
		{
			MelriLor.Core.Log.Warning("Can't find LoadingScreen in Resources folder");
            BlackBG.enabled = true;
			return false;
		}
		else
		{
			GameObject go = Instantiate(m_currentInstance) as GameObject;
            go.transform.SetParent( Container.transform, false );
		}

        BlackBG.enabled = false;

        ++m_currentIndex;
        if (m_currentIndex >= Prefabs.Count)
        {
            m_currentIndex = 0;
        }

		return false;
    }

    public IEnumerator Hide( bool waitForExitAnimation=false )
	{
		// Without waitForExitAnimation, the versus handler reference is kept and the children are
		// destroyed immediately.
		if( m_loadingVsIntroHandler != null && waitForExitAnimation )
		{
			yield return m_loadingVsIntroHandler.Hide();
			m_loadingVsIntroHandler = null;
		}
		this.Container.DestroyChildren();
        gameObject.SetActive(false);
    }
}
