using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Core;
using Alliance = MM.Online.Alliance;

/// <summary>
/// Perk popup pagination manager.
/// </summary>
public class AlliancePerkPopup : MonoBehaviour 
{
	[Header("NextPerkUI")]
	[SerializeField] private AlliancePerkUnlockPopulator m_nextPerk;

	[SerializeField]
	[Header("Perk Popup")]
	private AlliancePerkUnlockPopulator m_perkPrefab;
	[SerializeField] private GameObject m_perkParent;

	[Header("Pagination")]
	[SerializeField] private GameObject m_prevButton;
	[SerializeField] private GameObject m_nextButton;
	[SerializeField] private Text m_pageText;
	
	private int m_pageIndex;
	private int m_pageTotal;

	// Perks to populate the ui with.
	List<Definitions.AllianceLevelDefinition> m_unlockedLevels;

	[SerializeField] private int m_numberItemsPerPage = 4;

	/// <summary>
	/// On popup open fetch the perk information.
	/// </summary>
	public void PopupOpened()
	{
		// m_pageIndex is not reset here, so reopening the popup goes back to the last page viewed.
		ClearList();

		AllianceDatabase currentData = (AllianceDatabase)GameManifest.Instance.AllianceDatabase;
		Alliance currentAlliance = Singleton<PlayerState>.Instance.Alliance.Alliance;

		m_unlockedLevels = currentData.GetPerksUnlocked(currentAlliance.Level);
		// The list is reversed so the newest unlocks come first on page one, assuming
		// GetPerksUnlocked returns them in ascending order.
		m_unlockedLevels.Reverse();

		PopulateScreen();
	}

	/// <summary>
	/// Populate the perk information.
	/// </summary>
	void PopulateScreen()
	{
		AllianceDatabase currentData = (AllianceDatabase)GameManifest.Instance.AllianceDatabase;
		m_nextPerk.ShowNextUnlock();

		m_pageTotal = Mathf.CeilToInt(m_unlockedLevels.Count / (float)m_numberItemsPerPage);
		int startIndex = m_pageIndex * m_numberItemsPerPage;
		int finalIndex = System.Math.Min(startIndex + m_numberItemsPerPage, m_unlockedLevels.Count);

		for (int i = startIndex; i < finalIndex; ++i)
		{
			Definitions.AllianceLevelDefinition perk = m_unlockedLevels[i];
			// Only the first skill ID of each level is shown.
			Definitions.PerkDefinition definition = currentData.GetPerk(perk.AllianceSkillID1);

			AlliancePerkUnlockPopulator listItem = Instantiate(m_perkPrefab);
			listItem.transform.SetParent(m_perkParent.transform, false);
			listItem.Populate(definition, perk.Level);
			// The "new" flag is read before the perk is marked seen, so the badge shows on the
			// first view only.
			listItem.PerkIsNew(RaidBadges.PerkIsNew(definition.PerkID));

			// Only perks on the pages actually viewed are marked seen.
			RaidBadges.MarkPerkSeen(definition.PerkID);
		}

		m_pageText.text = string.Format("{0}/{1}", m_pageIndex + 1, m_pageTotal);
		m_pageText.gameObject.SetActive(m_pageTotal > 1);
		m_prevButton.SetActive(m_pageIndex > 0);
		m_nextButton.SetActive(m_pageIndex < m_pageTotal - 1);
	}

	/// <summary>
	/// Destroy perk entries.
	/// </summary>
	private void ClearList()
	{
		m_perkParent.DestroyChildren();
	}

	/// <summary>
	/// Decrease the current ui page and repopulate the content.
	/// </summary>
	public void UIPrev()
	{
		ClearList();
		m_pageIndex--;
		PopulateScreen();
	}

	/// <summary>
	/// Increase the current ui page and repopulate the content.
	/// </summary>
	public void UINext()
	{
		ClearList();
		m_pageIndex++;
		PopulateScreen();
	}
}
