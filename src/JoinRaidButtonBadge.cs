/*
 * Shows the "new" badge only while the player has a raid to join, and re-checks this on enable and
 * on every alliance info update.
 */
using MelriLor.Core;
using UnityEngine;

public class JoinRaidButtonBadge : MonoBehaviour
{
	[SerializeField]
	private GameObject m_new;

	private void OnEnable()
	{
		Singleton<PlayerState>.Instance.Alliance.AllianceInfoUpdated += AllianceInfoUpdated;
		AllianceInfoUpdated();
	}

	private void OnDisable()
	{
		Singleton<PlayerState>.Instance.Alliance.AllianceInfoUpdated -= AllianceInfoUpdated;
	}

	private void AllianceInfoUpdated()
	{
		m_new.SetActive(RaidBadges.HasToJoinRaid());
	}
}
