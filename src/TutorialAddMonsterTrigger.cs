/*
 * Guides monster selection in the second and third battles by reacting to the selection context's
 * events. In the second battle, creating the portraits points at the card of class m_kidtut. The
 * first added monster then moves the pointer to m_hain. The second added monster runs m_nextStep
 * on m_nextObj and removes this component. In the third battle it only points at m_duul, and only
 * when the player owns a monster whose subtype level is 1.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialAddMonsterTrigger : MonoBehaviour
{
  [SerializeField] NewMonsterSelectContext m_context = null;
  [SerializeField] TutorialStepSelectAttacker m_hain = null;
  [SerializeField] TutorialStepSelectAttacker m_kidtut = null;
  [SerializeField] TutorialStepSelectAttacker m_duul = null;
  [SerializeField] TutorialStep m_nextStep = null;
  [SerializeField] Transform m_container = null;
  [SerializeField] TutorialObject m_nextObj = null;

  /// <summary>
  /// Counts monsters added since the portraits were last created; it is reset there, so a rebuilt
  /// portrait list restarts the two-step sequence.
  /// </summary>
  int m_monstersAdded;

  void OnEnable()
  {
    if (NUF.SecondBattle())
    {
      m_context.OnMonsterAdded += OnMonsterAdded;
      m_context.OnPortraitsCreated += OnPortraitsCreated;
    }
    else if (NUF.ThirdBattle())
    {
      m_context.OnPortraitsCreated += OnPortraitsCreated;
    }
  }

  void OnDisable()
  {
    // Both handlers are removed whichever battle subscribed them, so the third battle also
    // detaches OnMonsterAdded even though it never attached it.
    m_context.OnMonsterAdded -= OnMonsterAdded;
    m_context.OnPortraitsCreated -= OnPortraitsCreated;
  }

  void OnPortraitsCreated()
  {
    if (NUF.SecondBattle())
    {
      m_monstersAdded = 0;
      TutorialManager.ExecuteStepAddMonster(m_container, m_kidtut);
    }
    else if (NUF.ThirdBattle())
    {
      // Find returns the first owned monster at level 1, or null if there is none, in which case
      // no hint appears.
      var tutMonster = Singleton<PlayerState>.Instance.Monsters.Find((m) => m.Subtype.Level == 1);
      if (tutMonster != null)
      {
        TutorialManager.ExecuteStepAddMonster(m_container, m_duul);
      }
    }
  }

  void OnMonsterAdded(Definitions.MonsterDefinition monster)
  {
    m_monstersAdded++;
    if (m_monstersAdded == 1)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
      TutorialManager.ExecuteStepAddMonster(m_container, m_hain);
    }
    else if (m_monstersAdded == 2)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
      TutorialManager.ExecuteStep(m_nextStep, m_nextObj);
      // Destroy(this) removes only this component, not its GameObject; its OnDisable then
      // unsubscribes both handlers.
      Destroy(this);
    }
  }
}
