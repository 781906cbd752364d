/*
 * Teaches skill use in the third battle. The first finished match points at the nuke skill button.
 * The first skill cast then points at the protect skill button, and the second cast points at the
 * card chosen by m_checkSkillAnytime. Activating a skill closes the current hint. Each flag lets
 * its step run only once for the life of the component.
 */
using UnityEngine;

public class TutorialCastSkillsTrigger : MonoBehaviour
{
    [SerializeField] HumanPlayer m_player = null;
    [SerializeField] MatchingState m_matching = null;
    [SerializeField] TutorialStepSelectAttacker m_skillNuke = null;
    [SerializeField] TutorialStepSelectAttacker m_skillProtect = null;
    [SerializeField] TutorialStepSelectAttacker m_checkSkillAnytime = null;
    [SerializeField] Transform m_container = null;
    bool m_protectCast;
    bool m_nukeCast;
    bool m_checkSkillsDone;
    bool m_elementalPowerExecuted;

    void OnEnable()
    {
        if (NUF.ThirdBattle())
        {
            m_matching.MatchFinished += OnMatchFinished;
            m_player.SkillActivated += OnSkillActivated;
            m_player.SkillCast += OnSkillCast;
        }
    }

    void OnDisable()
    {
        m_matching.MatchFinished -= OnMatchFinished;
        m_player.SkillActivated -= OnSkillActivated;
        m_player.SkillCast -= OnSkillCast;
    }

    void OnMatchFinished(int obj)
    {
        if (!m_nukeCast)
        {
            // Passing true makes the class-matching path highlight the card's SkillButton rather
            // than the whole card; the least-health path ignores the flag.
            TutorialManager.ExecuteStep(m_container, m_skillNuke, true);
            m_nukeCast = true;
        }
    }

    void OnSkillActivated()
    {
        SceneSingleton<TutorialView>.Instance.Finish();
    }

    void OnSkillCast()
    {
        if (!m_protectCast)
        {
            TutorialManager.ExecuteStep(m_container, m_skillProtect, true);
            m_protectCast = true;
        }
        else if (!m_checkSkillsDone)
        {
            TutorialManager.ExecuteStep(m_container, m_checkSkillAnytime);
            m_checkSkillsDone = true;
        }
    }
}
