/*
 * Shows the exclamation object while RaidBadges reports an empty defense team. It refreshes on
 * Start and whenever alliance info updates.
 */
using MM.Online;
using UnityEngine;

public class DefenseTeamBadge : MonoBehaviour {

    [SerializeField]
    private GameObject m_exclamation;

    PlayerService m_playerService;

    void Awake()
    {
        m_playerService = OnlineServiceManager.Instance.GetService<PlayerService>();
    }

    void Start()
    {
        UpdateBadge();
    }

    void OnEnable()
    {
        // Awake has already run by now, so the service lookup is done. If it returned null, only
        // Start's refresh happens.
        if (m_playerService != null)
        {
            m_playerService.PlayerState.Alliance.AllianceInfoUpdated += UpdateBadge;
        }
    }

    void OnDisable()
    {
        if (m_playerService != null)
        {
            m_playerService.PlayerState.Alliance.AllianceInfoUpdated -= UpdateBadge;
        }
    }

    private void UpdateBadge()
    {
        m_exclamation.SetActive(RaidBadges.DefenseTeamEmpty());
    }
}
