using MM.Online;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the member list: name, level and role, with the promote, demote and kick buttons
/// that the viewer's role allows on this member.
/// </summary>
public class AllianceMemberEntry : MonoBehaviour
{
	[SerializeField]
	private Text m_nameText;

	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private Text m_roleText;

	[SerializeField]
	private GameObject m_highlighter;

	[SerializeField]
	private UberButton m_promoteButton;

	[SerializeField]
	private UberButton m_demoteButton;

	[SerializeField]
	private UberButton m_kickButton;

	private AllianceMembersScreen m_screen;
	private AllianceMember m_member;

	public void Populate(AllianceMembersScreen screen, AllianceMember member, AllianceMember viewer)
	{
		m_screen = screen;
		m_member = member;

		m_nameText.text = member.Alias;
		m_levelText.text = member.MasterLevel.ToString();
		m_roleText.text = member.GetRoleType().ToString();
		m_highlighter.SetActive(member.Equals(viewer));

		m_promoteButton.gameObject.SetActive(CanPromote(viewer, member));
		m_demoteButton.gameObject.SetActive(CanDemote(viewer, member));
		m_kickButton.gameObject.SetActive(CanKick(viewer, member));
	}

	/// <summary>
	/// A viewer acts only on members of a lower role, and never on themselves.
	/// </summary>
	private static bool Outranks(AllianceMember viewer, AllianceMember member)
	{
		return viewer != null && !member.Equals(viewer) && viewer.GetRoleType() > member.GetRoleType();
	}

	/// <summary>
	/// Promotion goes no higher than second in command.
	/// </summary>
	public static bool CanPromote(AllianceMember viewer, AllianceMember member)
	{
		return Outranks(viewer, member) && viewer.MemberRole.HasPermission("promote_member") && member.GetRoleType() < AllianceMember.RoleType.SecondInCommand;
	}

	public static bool CanDemote(AllianceMember viewer, AllianceMember member)
	{
		return Outranks(viewer, member) && viewer.MemberRole.HasPermission("promote_member") && member.GetRoleType() > AllianceMember.RoleType.Member;
	}

	public static bool CanKick(AllianceMember viewer, AllianceMember member)
	{
		return Outranks(viewer, member) && viewer.MemberRole.HasPermission("kick_member");
	}

	public void OnPromotePressed()
	{
		m_screen.Promote(m_member, m_promoteButton);
	}

	public void OnDemotePressed()
	{
		m_screen.Demote(m_member, m_demoteButton);
	}

	public void OnKickPressed()
	{
		m_screen.OnKick(m_member, m_kickButton);
	}
}
