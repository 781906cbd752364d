/*
 * Displays the raid search popup. On Show it takes the alliance player state, subscribes to the
 * popup's state changes, and fills the league label and attacker banner from the player's own
 * alliance. Each state change shows or hides the defender details, and disabling unsubscribes and
 * hides the defender banner.
 */
using MM.Online;
using MM.Online.Requests;
using MelriLor.Core;

using UnityEngine;
using UnityEngine.UI;

public class AllianceFindRaidScreen : MonoBehaviour
{
	[HeaderAttribute("Alliance")]
    public Text LeagueText;
    [SerializeField] private Text m_allianceNameText;
	
	[HeaderAttribute("Defender")]
	public GameObject				OpponentEmpty;
	
	[HeaderAttribute("UI")]
    [SerializeField] private GameObject m_arcToStealParent;
    [SerializeField] private Text m_arcToStealText;
    
    [SerializeField] private AllianceBannerPopulator m_defenderBanner;
	[SerializeField] private AllianceBannerPopulator m_attackerBanner;
	
	private AllianceFindRaidPopup	m_context;
	
	private PlayerStateAlliance m_allianceState;
	
	private void OnDisable()
	{
		// Pairs with the += in Show, so repeated shows never stack handlers.
		m_context.OnStateChange -= OnStateChange;

	    m_defenderBanner.gameObject.SetActive(false);
	}
	
	public void Show( AllianceFindRaidPopup context)
	{
	    m_allianceState = PlayerState.Instance.Alliance;
		m_context = context;
		m_context.OnStateChange += OnStateChange;
		
        LeagueText.SetText("LEAGUE_NUM", m_allianceState.RaidEventContext.CurrentLeague);

		m_attackerBanner.Populate(m_allianceState.Alliance.FactionType, m_allianceState.Alliance.Name, m_allianceState.Alliance.Level);
	}
	
	private void OnStateChange(AllianceFindRaidPopup.State state)
	{
		switch( state)
		{
		case AllianceFindRaidPopup.State.OpponentFound:
			OpponentEmpty.SetActive( false);
		
            m_arcToStealParent.SetActive(true);
            m_defenderBanner.gameObject.SetActive(true);
            // The defender banner uses the faction from AttackData together with the opponent's
            // name and level.
            m_defenderBanner.Populate(m_context.AttackData.FactionType, m_context.Opponent.Name, (int)m_context.Opponent.Level);
            
            // "#,###0" groups thousands, so 12345 becomes "12,345" with the current culture's
            // separator.
            string arcToStealString = string.Format("{0:#,###0}", m_context.OpponentRawArc);
            m_arcToStealText.text = string.Format("{0} {1}", arcToStealString, Singleton<Localization>.Instance.Translate("ALLIANCEMATERIAL"));
            break;
		
        case AllianceFindRaidPopup.State.SearchingOpponent:
            // Searching hides the arc row; NoOpponentFound changes nothing on this screen.
            m_arcToStealParent.SetActive(false);
			break;	
		}			
	}	
}
