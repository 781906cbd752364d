/*
 * Shows a "new perk" badge and, only while that badge is hidden, an exclamation badge for free
 * contributions. Both are set from RaidBadges on Start, and again whenever alliance info updates
 * or a perk is marked seen; those handlers stay attached only while the component is enabled.
 */
using UnityEngine;

public class LevelBadges : MonoBehaviour
{
	[SerializeField]
	private GameObject						m_new;

	[SerializeField]
	private GameObject						m_exclamation;

	private MM.Online.PlayerService m_playerService;
	private void Awake()
	{
		m_playerService = MM.Online.OnlineServiceManager.Instance.GetService<MM.Online.PlayerService>();
	}

	private void Start()
	{
		UpdateBadge();
	}

	private void OnEnable()
	{
		if ( m_playerService != null )
			m_playerService.PlayerState.Alliance.AllianceInfoUpdated += UpdateBadge;
		RaidBadges.PerkWasSeen += UpdateBadge;
	}

	private void OnDisable()
	{
		if ( m_playerService != null )
			m_playerService.PlayerState.Alliance.AllianceInfoUpdated -= UpdateBadge;
		RaidBadges.PerkWasSeen -= UpdateBadge;
	}

	private void UpdateBadge()
	{
		m_new.SetActive( RaidBadges.HasNewPerk() );
		if ( m_exclamation != null )
		{
			// This reads the activeSelf value set just above, so the new-perk badge always takes
			// priority over the exclamation.
			m_exclamation.SetActive( RaidBadges.HasFreeContributions() && !m_new.activeSelf );
		}
	}
}
