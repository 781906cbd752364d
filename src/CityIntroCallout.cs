/*
 * Fills in and shows the battle intro banner. A map-node battle sets localization keys for the
 * active city and the node's area. A Vault battle switches off both localizing components and
 * writes the raid opponent names directly. Any other battle type leaves the text as it was, and
 * the banner is activated in every case.
 */
using MelriLor.Core;
using UnityEngine;

public class CityIntroCallout : MonoBehaviour
{
	[SerializeField]
	private LocalizeText		m_cityName;
	[SerializeField]
	private LocalizeText		m_areaName;
	[SerializeField]
	private GameObject			m_calloutObject;

	public void ShowCityIntroCallout()
	{
		MapNode mapNode = BattleContext.Instance.BattleState as MapNode;
		if( mapNode != null )
		{
			m_cityName.SetKey(PlayerState.Instance.ActiveMap.City.Definition.LocalizedName);
			m_areaName.SetKey(mapNode.Definition.LocalizedName);
		}
		else if(BattleContext.Instance.BattleType == BattleType.Vault)
		{
			MM.Online.RaidBattleContext raidSection = PlayerState.Instance.Alliance.RaidBattleContext;
			m_cityName.enabled = false;
			m_cityName.Value = raidSection.OpponentName;
			var raidBattle = BattleContext.Instance.BattleState as RaidBattle;
			m_areaName.enabled = false;
			m_areaName.Value = raidBattle.OpponentName;
		}

		m_calloutObject.SetActive(true);
	}
}
