/*
 * Prepares the opponent select screen's crew panel and faction banner. On each enable, it takes
 * the player's raid attackers in RaidAttackerOrder and passes them to the monster select context
 * to draw. It shows the spectator object when none of them has server health above zero. Awake
 * hooks the banner loader before assigning its resource, so that UpdateFactionBanner colours the
 * loaded banner with the element mapped from the alliance's faction.
 */
using Definitions;
using MM.Online;
using MelriLor.Core;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class RaidOpponentSelectScreen : MonoBehaviour
{
	public LabOpponentPopulator OpponentPopulator;

	[SerializeField]
	private NewMonsterSelectContext m_monsterContext;
	[SerializeField] private GameObject m_expectator;

	[SerializeField] private GameObjectResourceLoader m_bannerLocator;

	private void Awake()
	{
		m_bannerLocator.OnRetained += UpdateFactionBanner;
		m_bannerLocator.Resource = GameManifest.Instance.GenericGraphicsManifest.HubFactionBanner;
	}

	private void OnEnable()
	{
		List<MonsterDefinition> monsters = Singleton<PlayerState>.Instance.Monsters.FindAll((m) => { return m.IsRaidAttacker == true; });
		monsters = monsters.OrderBy(m => m.RaidAttackerOrder).ToList();

		// The spectator object is optional; without one, the health count is skipped.
		if (m_expectator != null)
		{
			int healthyMonsters = monsters.FindAll(x => OnlineHelper.CurrentServerHealth(x) > 0).Count;
			m_expectator.SetActive(healthyMonsters <= 0);
		}

		m_monsterContext.SetMonsters(monsters);
		m_monsterContext.PopulateAll();
	}

	private void UpdateFactionBanner(GameObject banner)
	{
		FactionType type = Singleton<PlayerState>.Instance.Alliance.Alliance.FactionType;
		banner.GetComponent<ElementalColouring>().CurrentElement = AllianceHUBScreen.FactionMappings[(int)type];
	}
}
