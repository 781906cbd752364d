/*
 * Drives the menu's badge icons from player state: a monster "new" badge, an inbox badge with the
 * unread count, and gacha indicators. Monster and inbox flags are recomputed when player-state or
 * badge events fire, and together they decide the top "new" badge through CheckTopNew. Gacha
 * availability is polled once a second by a coroutine that also drives the top exclamation. Awake
 * must run first to fetch the state and services that OnEnable subscribes to, and OnDisable
 * removes the same handlers and stops the polling.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Definitions;
using MelriLor.FenbeLio.Services;
using MelriLor.FenbeLio;
using MM.Online;
using System;
using MelriLor.Core;

public class HamburgerBadges : MonoBehaviour {
	[SerializeField] private GameObject m_topNew;
	[SerializeField] private GameObject m_topExclamation;
	[SerializeField] private GameObject m_gatcha;
	[SerializeField] private GameObject m_monstersNew;
	[SerializeField] private GameObject m_cleanup;
	[SerializeField] private GameObject m_inbox;
	[SerializeField] private Text m_inboxText;
	[SerializeField] private Text m_cleanupText;
    private PrivateUserStateService m_privateUserState;
	private PlayerState m_playerState;
	private MM.Online.TimeService m_timeService;
	/// <summary>
	/// Cached results of the latest checks; CheckTopNew combines the monster and inbox flags.
	/// </summary>
	private bool m_hasNewMonster;
	private bool m_hasNewInbox;
	private bool m_hasFreeGacha;
	private bool m_portalEnabled;
	private Coroutine m_checkGachaRoutine;

	private void Awake()
	{
		m_portalEnabled = NUF.PortalEnabled();

		m_privateUserState = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
		m_playerState = Singleton<PlayerState>.Instance;
		m_timeService = Services.TimeService;
		// The gacha and exclamation badges stay hidden until the polling coroutine shows them,
		// which never happens when the portal flag is off.
		m_gatcha.SetActive(false);
		m_cleanup.SetActive(false);
		m_inbox.SetActive(false);
		m_topExclamation.SetActive(false);

		CheckMonsters();
		CheckInbox();
	}

	private void OnEnable()
	{
		m_playerState.Monsters.MonsterAdded += OnMonsterAdded;
		m_playerState.Inbox.UserReadMessage += CheckInbox;
		m_playerState.Inbox.InboxRefreshed += CheckInbox;
		Badges.MonsterBadgeUpdated += OnMonsterBadgeUpdated;
		m_checkGachaRoutine = StartCoroutine(CheckGacha());
	}

	private void OnDisable()
	{
		m_playerState.Monsters.MonsterAdded -= OnMonsterAdded;
		m_playerState.Inbox.UserReadMessage -= CheckInbox;
		m_playerState.Inbox.InboxRefreshed -= CheckInbox;
		Badges.MonsterBadgeUpdated -= OnMonsterBadgeUpdated;
		if (m_checkGachaRoutine != null)
		{
			StopCoroutine(m_checkGachaRoutine);
			m_checkGachaRoutine = null;
		}
	}

	private void OnMonsterAdded(MonsterDefinition definition)
	{
		CheckMonsters();
	}

	private void OnMonsterBadgeUpdated()
	{
		CheckMonsters();
	}

	private void CheckMonsters()
	{
        // HasNewMonsters returns true at the first monster that Badges reports as new.
        m_hasNewMonster = HasNewMonsters();
        m_monstersNew.SetActive(m_hasNewMonster);
		CheckTopNew();
	}

	private bool HasNewMonsters()
	{
		var matches = m_playerState.Monsters;

		for (int i = 0; i < matches.Count; ++i)
		{
			var monster = matches[i];
            bool isnew = Badges.MonsterIsNew(monster);
			if (isnew)
			{
				m_hasNewMonster = true;
                return true;
			}
        }
        m_hasNewMonster = false;
        return false;
    }

	private void CheckInbox()
	{
		int unreadMessages = m_playerState.Inbox.GetUnreadMessages();
		// Zero unread hides the inbox badge, though the count text is still written.
		m_hasNewInbox = unreadMessages > 0;
		m_inbox.SetActive(m_hasNewInbox);
		m_inboxText.text = unreadMessages.ToString();
		CheckTopNew();
	}

	private IEnumerator CheckGacha()
	{
		// The portal flag is read once in Awake, so when it is false the coroutine ends at once.
		while (m_portalEnabled)
		{
			TimeSpan remainingTimeMonster = m_playerState.Gacha.NextMonsterFreePlay.Subtract(m_timeService.ComputedCurrentServerTime);
			TimeSpan remainingTimeArtefact = m_playerState.Gacha.NextArtefactFreePlay.Subtract(m_timeService.ComputedCurrentServerTime);
			TimeSpan remainingTimeSurplus = m_playerState.Gacha.NextSurplusFreePlay.Subtract(m_timeService.ComputedCurrentServerTime);
			bool hasMonstersInGacha = m_playerState.Gacha.Monsters.Count > 0;
			bool hasArtefactsInGacha = m_playerState.Gacha.Artefacts.Count > 0;
			// A timer is ready once its next free play is at or before the computed server time;
			// for example, a monster play due 30 seconds ago gives -30 seconds and is ready, but
			// it only counts when the monster pool is non-empty.
			bool freeMonsterReady = remainingTimeMonster.TotalSeconds <= 0;
			bool freeArtefactReady = remainingTimeArtefact.TotalSeconds <= 0;
			bool freeSurplusReady = remainingTimeSurplus.TotalSeconds <= 0 && NUF.SurplusGachaEnabled(); //Trigger when user is allowed to use it

			m_hasFreeGacha = ((freeMonsterReady && hasMonstersInGacha) || (freeArtefactReady && hasArtefactsInGacha) || freeSurplusReady);
            // A pending surplus badge forces the gacha badge on regardless of the timers.
            if (Badges.HasSurplusGacha())
            {
                m_hasFreeGacha = true;
            }
            m_topExclamation.SetActive(m_hasFreeGacha);
			m_gatcha.SetActive(m_hasFreeGacha);
			// Re-checked every second, so a timer that elapses while the menu is open shows
			// without any event.
			yield return new WaitForSeconds(1);
		}
	}

    private void CheckTopNew()
	{
		if (m_hasNewMonster || m_hasNewInbox)
		{
			m_topNew.SetActive(true);
        } else
		{
			m_topNew.SetActive(false);
        }
	}
}
