/*
 * Loads the current city into the map screen and keeps its resource retained for as long as the
 * window exists. Load is a coroutine that drops any previously held city resource, then fills the
 * name and difficulty labels. It waits for the new resource to be retained and for the populator
 * to build the city, and only then runs the map manager's entry calls and sets the camera.
 * OnDestroy releases whatever Load last retained.
 */
using System.Collections;
using UnityEngine;
using MelriLor.Core;
using UnityEngine.UI;

public class MapWindow : MonoBehaviour
{
    [SerializeField]
    private MapManager          m_mapManager;

    [Header("City Details")]
    [SerializeField]
    private GameObject          m_cityDetailRoot;

    [SerializeField]
    private Text                m_cityName;
	
    [SerializeField]
    private Image               m_regionBanner;

    [SerializeField]
    private Text                m_currentDifficulty;
    
    [Header("City Population")]
    [SerializeField]
    private MapCityPopulator    m_cityPopulator;

    private MapCityResource     m_cityResource;

    private GameObject          m_mapLocator;

    private MapCameraController m_mapController;
    private Vector3             m_mapDirection = Vector3.forward;

    public IEnumerator Load()
    {
        if (m_mapManager)
        {
            // City details show only while no event is selected.
            m_cityDetailRoot.SetActive(Singleton<EventsService>.Instance.Selected == null);

            if (m_cityResource)
            {
                // A held resource means a city was loaded before, so the intro flag is raised for
                // the populate call below and the old resource is released before the new one is
                // retained.
                SceneSingleton<BootLoader>.Instance.ShowMapIntro = true;
                m_cityResource.Release();
            }

            Populate(m_mapManager.City);

            m_cityResource = m_mapManager.City.CityResource;

            yield return m_cityResource.Retain();
            yield return m_cityPopulator.Populate(m_mapManager.City, SceneSingleton<BootLoader>.Instance.ShowMapIntro);

            // Cleared once passed on, so a later Load reuses it only if it is set again.
            SceneSingleton<BootLoader>.Instance.ShowMapIntro = false;

            GameManifest.UnloadAllBundlesRetainingAssets();

            m_mapManager.FinishNodes();
            m_cityPopulator.UpdateNextCityState();
            m_mapManager.EnterCity();
            m_cityPopulator.SetCamera();
        }
    }

    void OnEnable()
    {
        if (m_cityPopulator)
        {
            m_cityPopulator.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (m_cityPopulator)
        {
            m_cityPopulator.gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (m_cityResource)
        {
            // Balances the Retain in Load; nulling the field stops a second Release through this
            // path.
            m_cityResource.Release();
            m_cityResource = null;
        }
    }

    private void Populate(MapCity city)
    {
        m_cityName.SetText(city.Definition.LocalizedName);
        m_currentDifficulty.text    = city.Definition.LocalizedDifficultyType;
    }
}
