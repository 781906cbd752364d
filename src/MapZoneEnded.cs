/*
 * Shows Panel for a given zone and stores that zone; UIAcceptClick reads the zone's battle type
 * and hides Panel.
 */
using UnityEngine;
using MM;

public class MapZoneEnded : MonoBehaviour 
{
    public GameObject Panel;

    private MapZone m_zone;
	
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void OnDataChanged( MapCity city )
    {
    }

    public void Show( MapZone zone )
    {
        Panel.SetActive( true );
        m_zone = zone; 
    }
    
    /// <summary>
    /// Show must run first, because m_zone is read here.
    /// </summary>
    public void UIAcceptClick()
    {
        if( m_zone.BattleType == BattleType.Primary_Mission )
        {
        }
        else if( m_zone.BattleType == BattleType.Event )
        {
        }
        Panel.SetActive( false );
    }
}
