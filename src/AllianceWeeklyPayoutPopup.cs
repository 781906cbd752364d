/*
 * Weekly alliance lab payout popup. Show stores the payout model, hides every contribution row,
 * sets the banner and element colours from the player's alliance faction, fills the top rows,
 * writes the four payout totals and then starts the payout animation through WindowFlow. Pressing
 * collect lets the wallet show currency changes again and moves the window flow on with the
 * Collect trigger.
 */
using MelriLor;
using UnityEngine;

public class AllianceWeeklyPayoutPopup : WindowScene, IShowable<MM.Online.Models.AllianceLabWeeklyPayout>
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[Header("UI")]

	[SerializeField]
	private MelriLor.UI.SmartText m_userCut;

	[SerializeField]
	private UnityEngine.UI.Text m_conversionRate;

	[SerializeField]
	private MelriLor.UI.SmartText m_stashTotal;

	[SerializeField]
	private MelriLor.UI.SmartText m_totalPayout;

	[SerializeField]
	private ElementalColouring m_elementalColouring;

	/// <summary>
	/// Colour for the row of the signed-in user; every other row uses m_highlightOtherColor.
	/// </summary>
	[SerializeField]
	private Color m_highlightSelfColor;

	[SerializeField]
	private Color m_highlightOtherColor;

	[SerializeField]
	private SpriteResourceLoader m_banner;

	[SerializeField]
	private System.Collections.Generic.List<AlliancePayoutContributionEntry> m_entries = new System.Collections.Generic.List<AlliancePayoutContributionEntry>();

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Properties

	//Weekly payout model this screen is displaying
	private MM.Online.Models.AllianceLabWeeklyPayout m_context;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Unity Lifecycle

	private void OnEnable()
	{
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Event

	public void OnCollectPressed()
	{
		// Wallet visual updates are allowed again before the Collect trigger, so the displayed
		// balance can then show the payout.
		PlayerState.Instance.Wallet.BlockVisualCurrencyUpdate = false;
		Trigger("Collect");
	}

	#endregion
	///--------------------------------------------------------------------------------------------

	#region Implementation

	private void DisableEntries()
	{
		for (int i = 0; i < m_entries.Count; ++i)
		{
			AlliancePayoutContributionEntry entry = m_entries[i];
			entry.gameObject.SetActive(false);
		}
	} 

	public void Show(MM.Online.Models.AllianceLabWeeklyPayout context)
	{
		//Keep this model for reference
		m_context = context;

		// Every row is hidden first, so rows filled by an earlier Show and not needed now do not
		// stay visible.
		DisableEntries();
		ColourizeUIFaction();
		PopulateTopContributions();

		string materialCurrencyName = Localization.Instance.Translate("ALLIANCEMATERIAL");
		string labCurrencyName = Localization.Instance.Translate("ALLIANCECURRENCY");

		// The totals are cast to int before formatting, so any fractional part is dropped from the
		// displayed number.
		m_userCut.text = LocalizationUtils.Format("+ <img=arc_processed/> {0:#,0} {1}", (int)context.UserCut, labCurrencyName);
		// ConversionRate is a fraction shown as a percentage: 0.25 is displayed as "25%".
		m_conversionRate.text = LocalizationUtils.Format("{0}%", context.ConversionRate * 100);
		m_stashTotal.text = LocalizationUtils.Format("+ <img=arc_raw/> {0:#,0} {1}", (int)context.RawStashTotal, materialCurrencyName);
		m_totalPayout.text = LocalizationUtils.Format("+ <img=arc_processed/> {0:#,0} {1}", (int)context.TotalPayout, labCurrencyName);

		WindowFlow.Trigger("AllianceWeeklyPayoutAnimation");
	}

	private void PopulateTopContributions()
	{
		long userId = MM.Online.Services.UserService.CurrentUser.FenbeLioID;

		// Ranks from 1 up to one less than the row count are kept, plus the current user at any
		// rank. With 5 rows, ranks 1 to 4 are kept, and a user ranked 7 fills the fifth row. A
		// user already in the top ranks is matched only once, so the result never needs more rows
		// than there are.
		System.Collections.Generic.List<MM.Online.Models.AllianceLabWeeklyPayout.Contribution> topContributors = m_context.Contributions.FindAll(cont => ((cont.Rank >= 1 && cont.Rank < m_entries.Count) || cont.FenbelioID == userId));

		PlayerStateAlliance playerState = PlayerState.Instance.Alliance;

		for (int i = 0; i < topContributors.Count; i++)
		{
			MM.Online.Models.AllianceLabWeeklyPayout.Contribution contributor = topContributors[i];
			// Rows follow the order of Contributions, because FindAll keeps the original order.
			Color highlightColour = (contributor.FenbelioID == userId) ? m_highlightSelfColor : m_highlightOtherColor;
			MM.Online.AllianceMember allianceMember = playerState.GetMemberWithID(contributor.FenbelioID);

			// A VIP tag is added only when the contributor is found among the current alliance
			// members and is VIP; anyone not found shows the plain alias.
			string alias = (allianceMember != null && allianceMember.VIP) ? string.Format("{0}<img=vip/>", contributor.Alias) : contributor.Alias;

			m_entries[i].Populate(alias, contributor.Material, contributor.Rank, highlightColour);
			m_entries[i].gameObject.SetActive(true);
		}
	}

	private void ColourizeUIFaction()
	{
		MM.Online.FactionType factionType = PlayerState.Instance.Alliance.Alliance.FactionType;
		m_banner.Resource = GameManifest.Instance.GenericGraphicsManifest.GetFactionBannerSprite(factionType);

		// Each faction maps to one element colour; a faction not listed leaves the previous
		// element in place.
		switch (factionType)
		{
			case MM.Online.FactionType.Red:
				m_elementalColouring.CurrentElement = Element.Type.Fire;
				break;

			case MM.Online.FactionType.Blue:
				m_elementalColouring.CurrentElement = Element.Type.Water;
				break;

			case MM.Online.FactionType.Green:
				m_elementalColouring.CurrentElement = Element.Type.Earth;
				break;

			case MM.Online.FactionType.Dark:
				m_elementalColouring.CurrentElement = Element.Type.Dark;
				break;

			case MM.Online.FactionType.Light:
				m_elementalColouring.CurrentElement = Element.Type.Light;
				break;
		}
	}

	#endregion
}
