/*
 * In the first battle, shows m_step on the selected target's attack button when the button is
 * about to appear. When the attack starts, it closes the hint and destroys its whole GameObject.
 */
using UnityEngine;

public class TutorialAttackButtonTrigger : MonoBehaviour
{
    [SerializeField] HumanPlayer m_player = null;
    [SerializeField] TutorialStep m_step = null;

    bool m_alreadyShown;

    void OnEnable()
    {
        m_player.AttackButtonWillShow += OnAttackButtonWillShow;
        m_player.AttackStarted += OnAttackStarted;
    }

    void OnDisable()
    {
        m_player.AttackButtonWillShow -= OnAttackButtonWillShow;
        m_player.AttackStarted -= OnAttackStarted;
    }

    void OnAttackButtonWillShow()
    {
      // m_alreadyShown is set only when an attack starts, so the hint can be re-shown each time
      // the button appears until then.
      if (m_alreadyShown == false && NUF.FirstBattle())
        {
            TutorialManager.ExecuteStep(m_step, m_player.SelectedTarget.MonstersCard.TutorialAttackButton);
        }
    }

    void OnAttackStarted(Player player)
    {
      if (m_alreadyShown == false)
        {
          m_alreadyShown = true;
          SceneSingleton<TutorialView>.Instance.Finish();
          Destroy(gameObject);
        }
    }
}
