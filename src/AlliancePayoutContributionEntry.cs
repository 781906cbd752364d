/*
 * Fills one row of the weekly payout ranking with a member's alias, rank and raw contribution, and
 * tints all three texts with the same colour so the caller can pick out one row.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlliancePayoutContributionEntry : MonoBehaviour
{
	///--------------------------------------------------------------------------------------------
	#region UI

	[SerializeField]
	private Text				m_rank;

	[SerializeField]
	private MelriLor.UI.SmartText	m_name;

	[SerializeField]
	private MelriLor.UI.SmartText	m_rawContribution;

	#endregion
	///--------------------------------------------------------------------------------------------

	///--------------------------------------------------------------------------------------------
	#region Method

	public void Populate(string alias, long material, long rank, Color highlightColour)
	{
		m_name.text = alias;
		m_name.color = highlightColour;

		// Rank is shown with a leading hash, so rank 3 reads as "#3".
		m_rank.text = LocalizationUtils.Format("#{0}", rank);
		m_rank.color = highlightColour;

		// The #,0 pattern asks for digit grouping with no decimals, and the raw-material icon tag
		// comes before the number.
		m_rawContribution.text = LocalizationUtils.Format("<img=arc_raw/> {0:#,0}", material);
		m_rawContribution.color = highlightColour;
	}

	#endregion
	///--------------------------------------------------------------------------------------------
}
