/*
 * Shows the new marker while RaidBadges reports a new perk. It refreshes on Start, on alliance
 * info updates, and when a perk is marked seen.
 */
using UnityEngine;
using MM.Online;

public class NewPerkBadge : MonoBehaviour 
{

    [SerializeField]
    private GameObject m_new;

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
        if (m_playerService != null)
        {
            m_playerService.PlayerState.Alliance.AllianceInfoUpdated += UpdateBadge;
        }

        // PerkWasSeen is static, so the handler must be removed in OnDisable. Otherwise it stays
        // attached after the badge is disabled or destroyed.
        RaidBadges.PerkWasSeen += UpdateBadge;
    }

    void OnDisable()
    {
        if (m_playerService != null)
        {
            m_playerService.PlayerState.Alliance.AllianceInfoUpdated -= UpdateBadge;
        }

        RaidBadges.PerkWasSeen -= UpdateBadge;
    }

    private void UpdateBadge()
    {
        m_new.SetActive(RaidBadges.HasNewPerk());
    }
}
