/*
 * Fills one leaderboard row with rank, alias and XP. It highlights the row belonging to the
 * current user, then reparents the row into the given slot and resets its layout.
 */
using MM.Online;
using static MM.Online.Services;
using UnityEngine;
using UnityEngine.UI;

public class AllianceContributorEntry : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_rectTransform;

	[SerializeField]
	private Text m_rank;

	[SerializeField]
	private Text m_name;

	[SerializeField]
	private Text m_contribution;

	[SerializeField]
	private GameObject m_highlighter;

	public void Populate(AllianceXPLeaderboard.Contribution contributor, Transform slot)
	{
		m_rank.text = "#" + contributor.Rank;
		m_name.text = contributor.Alias;
		m_contribution.text = LocalizationUtils.FormatThousandSeperator(contributor.Exp) + " XP";
		// The highlighter is optional; when present, it lights only for the current user's row.
		if (!(m_highlighter == null))
		{
			bool active = contributor.FenbelioID == UserService.CurrentUser.FenbeLioID;
			m_highlighter.SetActive(active);
		}
		base.transform.SetParent(slot);
		// Zero offsets stretch the row to fill the slot's anchors, and the scale, rotation and
		// position resets clear any inherited transform.
		m_rectTransform.offsetMin = Vector2.zero;
		m_rectTransform.offsetMax = Vector2.zero;
		m_rectTransform.localScale = Vector2.one;
		m_rectTransform.localRotation = Quaternion.identity;
		m_rectTransform.localPosition = Vector2.zero;
	}
}
