/*
 * Keeps two map badges in step with raid state, re-evaluating them whenever alliance info changes
 * or a perk or vault payout is seen.
 */
using static MM.Online.Services;
using MelriLor.Core;
using UnityEngine;

public class AllianceMapBadges : MonoBehaviour
{
	[SerializeField]
	public GameObject m_new;

	[SerializeField]
	public GameObject m_exclamation;

	private void OnEnable()
	{
		Singleton<PlayerState>.Instance.Alliance.AllianceInfoUpdated += UpdateBadges;
		RaidBadges.PerkWasSeen += UpdateBadges;
		RaidBadges.VaultPayoutWasSeen += UpdateBadges;
		// Evaluates the badges immediately so they are correct on enable, without waiting for the
		// first event.
		UpdateBadges();
	}

	private void OnDisable()
	{
		// Unsubscribes from the same three events so a disabled badge is not updated.
		Singleton<PlayerState>.Instance.Alliance.AllianceInfoUpdated -= UpdateBadges;
		RaidBadges.PerkWasSeen -= UpdateBadges;
		RaidBadges.VaultPayoutWasSeen -= UpdateBadges;
	}

	private void UpdateBadges()
	{
		bool active = false;
		bool active2 = false;
		// "New" shows for a pending raid join, a new perk or a vault payout. The exclamation shows
		// when a raid can be opened or the defense team is empty.
		if (RaidBadges.HasToJoinRaid() || RaidBadges.HasNewPerk() || RaidBadges.HasVaultPayout())
		{
			active = true;
		}
		if (RaidBadges.CanOpenRaid() || RaidBadges.DefenseTeamEmpty())
		{
			active2 = true;
		}
		m_new.SetActive(active);
		m_exclamation.SetActive(active2);
	}
}
