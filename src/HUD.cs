/*
 * Scene singleton HUD whose shown job is switching the speed indicator on or off.
 */
using UnityEngine;

public class HUD : SceneSingleton<HUD>
{
    [SerializeField]
    private GameObject m_speedIndicator;

    public HUD()
    { 
        
    }

    public void SpeedIndicatorEnabled(bool enable)
    {
        m_speedIndicator.SetActive(enable);
    }
}
