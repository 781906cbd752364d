using System;
using MM.Online;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One alliance found by a search, with a button to apply to it.
/// </summary>
public class AllianceSearchEntry : MonoBehaviour
{
	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private Text m_descriptionText;

	[SerializeField]
	private Text m_membersText;

	[SerializeField]
	private Image m_sigilNode;

	[SerializeField]
	private AllianceSearchSigilData m_sigilData;

	[SerializeField]
	private UberButton m_applyButton;

	private Action<AllianceSearchEntry> m_apply;

	public Alliance Alliance { get; private set; }

	public void Populate(AllianceJoinSearchGlobal screen, Alliance alliance)
	{
		Populate(alliance, screen.ApplyRequestSend);
	}

	public void Populate(AllianceJoinSearchScreen screen, Alliance alliance)
	{
		Populate(alliance, screen.ApplyRequestSend);
	}

	/// <summary>
	/// Both public overloads end here and differ only in which screen's ApplyRequestSend is called
	/// back.
	/// </summary>
	private void Populate(Alliance alliance, Action<AllianceSearchEntry> apply)
	{
		Alliance = alliance;
		m_apply = apply;
		m_nameText.text = alliance.Name;
		m_descriptionText.text = alliance.Description;
		m_membersText.text = string.Format("{0}/{1}", alliance.MemberCount, alliance.MemberCap);
		// With no sigil data the sprite is left as it was.
		if (m_sigilData != null)
		{
			m_sigilNode.sprite = m_sigilData.GetImageForFaction(alliance.FactionType);
		}
		// A full alliance takes no more applications.
		m_applyButton.ButtonState = alliance.MemberCount < alliance.MemberCap ? ButtonType.CTA : ButtonType.Inactive;
	}

	/// <summary>
	/// Once applied, the button stays inactive, so OnApplyPressed does nothing on a second press.
	/// </summary>
	public void SetApplied()
	{
		m_applyButton.ButtonState = ButtonType.Inactive;
	}

	public void OnApplyPressed()
	{
		// Inactive covers both a full alliance and one already applied to.
		if (m_applyButton.ButtonState != ButtonType.Inactive)
		{
			m_apply(this);
		}
	}
}
