/*
 * Exposes the battle music switch-state IDs as the names of GameObjects assigned in the inspector.
 * Renaming one of those objects changes the string AudioBattleMusicManager sends as a switch
 * state.
 */
using MM;
using UnityEngine;
using UnityEngine.Audio;

public class AudioBattleMusicTransitionIDs : SceneSingleton<AudioBattleMusicTransitionIDs>
{
    [SerializeField]
    private GameObject IntroPhase;
    [SerializeField]
    private GameObject PickPhase;
    [SerializeField]
    private GameObject BoardPhasePartOne;
    [SerializeField]
    private GameObject BoardPhasePartTwo;
    [SerializeField]
    private GameObject SkillPhase;
    [SerializeField]
    private GameObject HumanAttackPhase;
    [SerializeField]
    private GameObject OpponentTurnPhase;
    [SerializeField]
    private GameObject OpponentAttackPhase;
    [SerializeField]
    private GameObject FinalBlowPhase;

    /// <summary>
    /// Each getter reads the name on every call. The manager compares these strings with its stored
    /// state to choose stingers, so two objects with the same name count as the same phase.
    /// </summary>
    public string IntroPhaseID { get { return IntroPhase.name; } }
    public string PickPhaseID { get { return PickPhase.name; } }
    public string BoardPhasePartOneID { get { return BoardPhasePartOne.name; } }
    public string BoardPhasePartTwoID { get { return BoardPhasePartTwo.name; } }

    public string SkillPhaseID { get { return SkillPhase.name; } }

    public string HumanAttackPhaseID { get { return HumanAttackPhase.name; } }

    public string OpponentTurnPhaseID { get { return OpponentTurnPhase.name; } }

    public string OpponentAttackPhaseID { get { return OpponentAttackPhase.name; } }

    public string FinalBlowPhaseID { get { return FinalBlowPhase.name; } }
}
