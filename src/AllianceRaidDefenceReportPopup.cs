/*
 * Popup that summarises an alliance raid on the player's alliance: stash stolen, attacker name and
 * level, survivors, top killer and first to fall. Show takes the report and chooses one of three
 * panels: the crew was defeated, the crew was not defeated, or the player did not take part. The
 * faction banner loads on its own; when it is retained, PopulateScreen colours it and the popup
 * with the attacker's faction element, using the report Show stored.
 */
using MM.Online;
using MM.Online.Models;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class AllianceRaidDefenceReportPopup : WindowScene, IShowable<AllianceRaidDefenseReport>
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	private MelriLor.UI.SmartText m_stashStolen;

	[SerializeField]
	private Text m_survivingMembers;

	[SerializeField]
	private Text m_raidedBy;

	[SerializeField]
	private Text m_raidedByLevel;

	[SerializeField]
	private Text m_allianceName;

	[SerializeField]
	private Text m_monsterKiller;

	[SerializeField]
	private Text m_firstToFall;

	[SerializeField]
	private Text m_fightsWon;

	[SerializeField]
	private Text m_monsterKills;

	[SerializeField]
	private Text m_defeatedByName;

	[SerializeField]
	private GameObject m_defeatedByContainer;

	[SerializeField]
	private GameObjectResourceLoader[] m_avatarSlots;

	[SerializeField]
	private GameObject m_undefeatedContainer;

	[SerializeField]
	private GameObject m_noHelpContainer;

	[SerializeField]
	private Canvas m_rootCanvas;

	[SerializeField]
	private ElementalColouring m_elementalColouring;

	[SerializeField]
	private GameObjectResourceLoader m_bannerHolder;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Inner

	private enum CrewState
	{
		/// <summary>
		/// The player had no crew in the defence, so the no-help panel is shown.
		/// </summary>
		NoCrew,
		Defeated,
		UnDefeated
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Properties

	/// <summary>
	/// Raid defence report model
	/// </summary>
	private AllianceRaidDefenseReport m_report;
	/// <summary>
	/// Worked out in Show from UserParticipated and Defeated, then used to pick which panel is
	/// active.
	/// </summary>
	private CrewState m_crewState;
	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity lifecycle

	private void Awake()
	{
		// The handler is subscribed before Resource is set, so the retained callback can reach
		// PopulateScreen when loading finishes.
		m_bannerHolder.OnRetained += PopulateScreen;
		m_bannerHolder.Resource = GameManifest.Instance.GenericGraphicsManifest.HubFactionBanner;
	}

	/// <summary>
	/// Activate the screen
	/// </summary>
	private void OnEnable()
	{
		// m_animator is inherited from WindowScene; the Enter trigger plays on every enable.
		m_animator.SetTrigger("Enter");
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Events
	
	/// <summary>
	/// Collect button pressed
	/// </summary>
	public void OnCollectPressed()
	{

	}

	#endregion
	///--------------------------------------------------------------------------------------------

	private void PopulateScreen(GameObject banner)
	{
		// When the banner is retained before Show has stored a report, nothing is coloured.
		if (m_report != null)
		{
			// The enemy faction enum's integer value indexes the shared faction-to-element table.
			Element.Type blockType = AllianceHUBScreen.FactionMappings[(int)m_report.EnemyFaction];
			// The same element colours both the loaded banner instance and the popup's own
			// ElementalColouring, so they match.
			banner.GetComponentInChildren<ElementalColouring>().CurrentElement = blockType;
			m_elementalColouring.CurrentElement = blockType;
		}
	}

	#region Popup Implementation

	public void Show(AllianceRaidDefenseReport context)
	{
		m_report = context;
		m_stashStolen.text = string.Format("<img=arc_raw/> {0} {1}", LocalizationUtils.FormatNumber(context.StashStolen, "n0"), Localization.Instance.Translate("ALLIANCEMATERIAL"));
		m_allianceName.text = MelriLor.Core.Singleton<PlayerState>.Instance.Alliance.Alliance.Name;
		m_raidedBy.UpdateParameters(context.EnemyName);
		m_raidedByLevel.text = context.EnemyLevel.ToString();
		// Shown as survivors over total defenders, for example 3 survivors of 5 reads "3/5".
		m_survivingMembers.text = string.Format("{0}/{1}", context.SurvivingMembers, context.TotalDefenders);
		m_firstToFall.text = context.FirstToFall;
		m_monsterKiller.text = context.TopMonsterKiller;

		if (context.UserParticipated)
		{
			// Crew kill and win counts come from RaidTeamReport, so they are only written when the
			// player took part; otherwise those texts keep their previous values.
			m_crewState = context.RaidTeamReport.Defeated ? CrewState.Defeated : CrewState.UnDefeated;
			m_monsterKills.text = string.Format("{0}", context.RaidTeamReport.MonsterKills);
			m_fightsWon.text = string.Format("{0}", context.RaidTeamReport.FightsWon);
		}
		else
		{
			m_crewState = CrewState.NoCrew;
		}

		switch (m_crewState)
		{
			case CrewState.Defeated:
				m_defeatedByContainer.SetActive(true);
				m_undefeatedContainer.SetActive(false);
				m_noHelpContainer.SetActive(false);				

				// Populate victors information
				m_defeatedByName.text = context.RaidTeamReport.KilledBy;

				// Each killer monster becomes a definition whose tier-specific graphics give the
				// avatar portrait for the slot with the same index; m_avatarSlots must be at least
				// as long as KilledByMonsters.
				for (int i = 0; i < context.RaidTeamReport.KilledByMonsters.Count; i++)
				{
					ServerMonster monster = context.RaidTeamReport.KilledByMonsters[i];
					Definitions.MonsterDefinition monsterDef = MonsterFactory.CreateMonsterDefinition(monster);
					MonsterManifest.MonsterGraphics graphics = monsterDef.Payload.GetGraphics(monsterDef.Type.Tier);
					m_avatarSlots[i].Resource = graphics.AvatarPortrait;
				}

				// remove unneeded avatar
				for (int i = context.RaidTeamReport.KilledByMonsters.Count; i < 3; i++)
				{
					// Slots from the killer count up to three are hidden; with 2 killers, slots 0
					// and 1 show portraits and slot 2 is hidden.
					m_avatarSlots[i].gameObject.SetActive(false);
				}
				break;

			case CrewState.UnDefeated:
				m_defeatedByContainer.SetActive(false);
				m_undefeatedContainer.SetActive(true);
				m_noHelpContainer.SetActive(false);
				break;

			case CrewState.NoCrew:
				m_defeatedByContainer.SetActive(false);
				m_undefeatedContainer.SetActive(false);
				m_noHelpContainer.SetActive(true);
				break;
		}
	}

	#endregion
}
