/*
 * Counts down a dead monster's revive time on a portrait child object and calls back the parent
 * MonsterPortrait when the countdown ends. OnEnable reads the definition from the parent and
 * chooses either an info mode for dead raid attackers or a revive countdown with a fixed expiry
 * time. Update then calls UpdateTimer, which redraws the text once per whole second and signals
 * the parent once at zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using MM.Online;

public class MonsterPortraitDeathTimer : MonoBehaviour
{
  [SerializeField] private Text m_deadTimerText;
  [SerializeField] private GameObject m_icon;
  [SerializeField] private LocalizeText m_buttonText;
  
  private DateTime m_expires;
  private bool m_deathTimerWaiting;
  private int m_secondsRemaining;
  private Definitions.MonsterDefinition m_monsterDefinition;
  private MM.Online.TimeService m_timeService;
  private MonsterPortrait m_context;

  private void OnDisable()
  {
    MM.Log.DebugYellow("disable?");
  }

  /// <summary>
  /// Requires a parent MonsterPortrait that already has a monster assigned.
  /// </summary>
  void OnEnable()
  {
    m_context = this.GetComponentInParent<MonsterPortrait>();
    m_timeService = MM.Online.Services.TimeService;
    m_monsterDefinition = m_context.Monster;

    if (m_monsterDefinition.IsRaidAttacker && OnlineHelper.CurrentServerHealth(m_monsterDefinition) == 0)
    {
      m_icon.SetActive(false);
      m_buttonText.SetKey("INFO");
      m_deadTimerText.text = String.Empty;
      m_deathTimerWaiting = false;
    }
    else
    {
      m_icon.SetActive(true);
      m_buttonText.SetKey("REVIVE");

      // Only monsters above tier 0 with zero server health count down.
      m_deathTimerWaiting = m_monsterDefinition.Type.Tier > 0 && OnlineHelper.CurrentServerHealth(m_monsterDefinition) == 0;
      m_secondsRemaining = -1;

      // The expiry is fixed at enable time, so later changes to the remaining time are not picked
      // up until the next enable.
      m_expires = m_timeService.ComputedCurrentServerTime + OnlineHelper.DeadTimeRemaining(m_monsterDefinition);
    }
  }

  void Update()
  {
    if (m_monsterDefinition != null && !m_monsterDefinition.IsRaidAttacker && m_deathTimerWaiting)
    {
      UpdateTimer();
    }
  }

  void UpdateTimer()
  {
    TimeSpan currentTimeSpan = m_expires.Subtract(m_timeService.ComputedCurrentServerTime);
    int currentSeconds = Mathf.Max(0,(int)currentTimeSpan.TotalSeconds);

    if (m_secondsRemaining != currentSeconds)
    {
      m_deadTimerText.SetText(currentTimeSpan.ToReadableString( false ));
      m_secondsRemaining = currentSeconds;
    }

    // The waiting flag is cleared before the callback, so OnDeathTimerFinished fires only once per
    // enable.
    if (currentSeconds == 0)
    {
      m_deathTimerWaiting = false;
      m_context.OnDeathTimerFinished();
    }
  }
}
