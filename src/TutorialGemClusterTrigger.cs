/*
 * Teaches the press-and-hold gem burst in the first battle and shows the elemental power hint in
 * the third. When the player's board phase begins in the first battle, it shows the gem cluster
 * step and hooks board input. A press turns matching off and starts a timer of m_delayPressHold
 * seconds: releasing early cancels the match, while waiting it out turns matching back on and
 * changes the text to the release prompt. Finished matches show the two after-burst steps in turn,
 * and later matches just close the hint.
 */
using System.Collections;
using MelriLor.Core;
using UnityEngine;

public class TutorialGemClusterTrigger : MonoBehaviour
{
  [SerializeField] BattleFlow m_flow = null;
  [SerializeField] MatchingState m_matching = null;
  [SerializeField] TutorialStep m_stepGemCluster = null;
  [SerializeField] TutorialStep m_stepGemAfterBurst = null;
  [SerializeField] TutorialStep m_stepGemAfterBurst2 = null;
  [SerializeField] TutorialStep m_elementalPower = null;
  [SerializeField] TutorialObject m_tutorialObjectGemCluster = null;
  [SerializeField] TutorialObject m_tutorialObjectElementalPower = null;

  /// <summary>
  /// Holds the running hold timer. StopCoroutine does not clear this reference, so it stays
  /// non-null after the first press.
  /// </summary>
  Coroutine m_coroutine;
  /// <summary>
  /// True from a press until the pointer goes up, so a second press inside one hold cannot restart
  /// the timer.
  /// </summary>
  bool m_pointerIsDown;
  /// <summary>
  /// True while the hold timer waits and false once it completes. It stays true if the timer is
  /// stopped before then.
  /// </summary>
  bool m_waitingHold;
  /// <summary>
  /// Hold time in seconds. OnEnable replaces it with the remote value nuf_press_hold_time, passing
  /// this value as the fallback.
  /// </summary>
  float m_delayPressHold = 0.25f;

  void OnEnable()
  {
    var scTut = NUF.FirstBattle();
    var scTut3 = NUF.ThirdBattle();

    if (scTut || scTut3)
    {
      m_delayPressHold = RemoteClientConfig.GetFloat("nuf_press_hold_time", m_delayPressHold);
      m_flow.PlayerBoardPhase += OnPlayerBoardPhase;
      m_matching.PopPhaseStarted += OnPopPhaseStarted;
      m_matching.MatchFinished += OnMatchFinished;
    }
  }

  void OnDisable()
  {
    m_flow.PlayerBoardPhase -= OnPlayerBoardPhase;
    m_matching.PopPhaseStarted -= OnPopPhaseStarted;
    m_matching.MatchFinished -= OnMatchFinished;
  }

  void OnBoardInputChanged(BoardInput.State state, Gem gem)
  {
    if (NUF.FirstBattle())
    {
      // Any input change first stops a pending timer and restores the cluster step's indicator
      // text, undoing the release prompt.
      if (m_coroutine != null)
      {
        StopCoroutine(m_coroutine);
        SceneSingleton<TutorialView>.Instance.IndicatorText.text = Singleton<Localization>.Instance.Translate(m_stepGemCluster.IndicatorText);
      }

      if (state == BoardInput.State.GemPressed)
      {
        if (m_coroutine != null)
        {
          StopCoroutine(m_coroutine);
        }

        // Only the first press of a hold starts the timer, and only while the matcher component is
        // enabled. After a too-short release, the matcher stays disabled until OnPointerUp turns
        // it back on.
        if (m_pointerIsDown == false && SceneSingleton<Board>.Instance.Matching.enabled)
        {
          SceneSingleton<Board>.Instance.Matching.DisableMatching = true;
          m_coroutine = StartCoroutine(EnableMatching());
          m_pointerIsDown = true;
        }
      }
      else if (state == BoardInput.State.None)
      {
        // The pointer was released while the timer was still waiting, so the hold was too short
        // and the pending match is cancelled.
        if (m_pointerIsDown && m_waitingHold)
        {
          SceneSingleton<Board>.Instance.Matching.enabled = false;
          if (m_coroutine != null)
          {
            StopCoroutine(m_coroutine);
          }

          SceneSingleton<Board>.Instance.Matching.CancelMatch();
        }
      }
      else if (state == BoardInput.State.GemSelected)
      {
        if (m_coroutine != null)
        {
          StopCoroutine(m_coroutine);
        }

        // Moving onto another gem before the hold time has passed cancels the match in the same
        // way.
        if (m_waitingHold)
        {
          SceneSingleton<Board>.Instance.Matching.CancelMatch();
        }
      }
    }
  }

  void OnPointerUp(Gem gem)
  {
    // Turns the matcher component back on after a too-short release turned it off.
    m_pointerIsDown = false;
    SceneSingleton<Board>.Instance.Matching.enabled = true;
  }

  IEnumerator EnableMatching()
  {
    m_waitingHold = true;
    // For example, with the default 0.25, matching stays disabled for a quarter of a second after
    // the press.
    yield return new WaitForSeconds(m_delayPressHold);
    // DisableMatching and enabled are separate switches, and both are reset so the board can match
    // again.
    SceneSingleton<Board>.Instance.Matching.DisableMatching = false;
    SceneSingleton<Board>.Instance.Matching.enabled = true;
    SceneSingleton<TutorialView>.Instance.IndicatorText.text = Singleton<Localization>.Instance.Translate("RELEASE_TO_BURST");
    m_waitingHold = false;
  }

  void OnPlayerBoardPhase(Player player)
  {
    if (m_stepGemCluster.Executed == false && NUF.FirstBattle())
    {
      m_tutorialObjectGemCluster.gameObject.SetActive(true);
      TutorialManager.ExecuteStep(m_stepGemCluster, m_tutorialObjectGemCluster);
      m_stepGemCluster.Executed = true;
      // The board input handlers are attached only here and are removed after the first finished
      // match in the first battle.
      SceneSingleton<Board>.Instance.Input.OnBoardInputChanged += OnBoardInputChanged;
      SceneSingleton<Board>.Instance.Input.BoardEvents.OnPointerUp += OnPointerUp;
    }
    
    
    if (m_elementalPower.Executed == false && NUF.ThirdBattle())
    {
      m_tutorialObjectElementalPower.gameObject.SetActive(true);
      TutorialManager.ExecuteStep(m_elementalPower, m_tutorialObjectElementalPower);
      m_elementalPower.Executed = true;
    }
  }

  void OnPopPhaseStarted()
  {
    SceneSingleton<TutorialView>.Instance.Finish();
  }

  void OnMatchFinished(int obj)
  {
    if (NUF.FirstBattle())
    {
      if (!m_stepGemAfterBurst.Executed)
      {
        SceneSingleton<Board>.Instance.Input.OnBoardInputChanged -= OnBoardInputChanged;
        SceneSingleton<Board>.Instance.Input.BoardEvents.OnPointerUp -= OnPointerUp;

        // Both after-burst steps use the elemental power object as their target.
        m_tutorialObjectElementalPower.gameObject.SetActive(true);
        TutorialManager.ExecuteStep(m_stepGemAfterBurst, m_tutorialObjectElementalPower);
        m_stepGemAfterBurst.Executed = true;
      }
      else if (!m_stepGemAfterBurst2.Executed)
      {
        m_tutorialObjectElementalPower.gameObject.SetActive(true);
        TutorialManager.ExecuteStep(m_stepGemAfterBurst2, m_tutorialObjectElementalPower);
        m_stepGemAfterBurst2.Executed = true;
      }
      else
      {
        // From the third finished match on, this only closes the current hint.
        SceneSingleton<TutorialView>.Instance.Finish();
      }
    }
  }
}
