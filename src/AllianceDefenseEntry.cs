using System.Collections.Generic;
using MM.Online;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One member's raid defence crew: the name and a slot per defending monster.
/// </summary>
public class AllianceDefenseEntry : MonoBehaviour
{
	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private GameObject m_playerHighlight;

	[SerializeField]
	private List<GameObject> m_monsterSlots = new List<GameObject>();

	public List<ServerMonster> Monsters { get; private set; }

	public void Populate(AllianceMember member, bool isPlayer)
	{
		// A null member, or one with no lineup, gets an empty list, so every slot below is hidden.
		Monsters = member != null && member.Lineup != null ? member.Lineup.Monsters : new List<ServerMonster>();

		m_nameText.text = member != null ? member.Alias : string.Empty;
		m_levelText.text = member != null ? member.MasterLevel.ToString() : string.Empty;
		m_playerHighlight.SetActive(isPlayer);

		// Slots past the lineup size are hidden; monsters past the slot count are not shown.
		for (int i = 0; i < m_monsterSlots.Count; ++i)
		{
			m_monsterSlots[i].SetActive(i < Monsters.Count);
		}
	}
}
