/*
 * Drives the city-map hints for summoning and evolving. Entering a city may point at the hamburger
 * button, either for the free summon or, in the seventh battle once an evolution is ready, for
 * evolving. The public click handlers close the current hint and chain to the portal or monster
 * collection step. Each step's Executed flag keeps a hint from coming back after it has been
 * handled.
 */
using UnityEngine;

public class TutorialBattleSixTrigger : MonoBehaviour
{
  public TutorialStep m_stepHamburgerToSummon;
  public TutorialObject m_ownerHamburgerToSummon;
  public TutorialStep m_stepPortalButton;
  public TutorialObject m_ownerPortalButton;
  public TutorialStep m_stepHamburgerToEvolve;
  public TutorialObject m_ownerHamburgerToEvolve;
  public TutorialStep m_stepMonsterCollectionButton;
  public TutorialObject m_ownerMonsterCollectionButton;

  void OnEnable()
  {
    MapManager.CityEntered += OnCityEntered;
  }

  void OnDisable()
  {
    MapManager.CityEntered -= OnCityEntered;
  }

  void OnCityEntered(MapCity city)
  {
    if (NUF.ShowFreeGatcha() && !m_stepHamburgerToSummon.Executed)
    {
      TutorialManager.ExecuteStep(m_stepHamburgerToSummon, m_ownerHamburgerToSummon);
    }

    // This check runs independently of the first, so when both hold, the evolve step is shown
    // second and replaces the summon step in the view.
    if (NUF.SeventhBattle() && NUF.FirstEvolutionReady() && !m_stepHamburgerToEvolve.Executed)
    {
      TutorialManager.ExecuteStep(m_stepHamburgerToEvolve, m_ownerHamburgerToEvolve);
    }
  }

  public void HamburgerClicked()
  {
    if (NUF.ShowFreeGatcha() && !m_stepHamburgerToSummon.Executed)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
      // Set here as well because Finish marks a step only when the view was actually showing one.
      m_stepHamburgerToSummon.Executed = true;
      if (!m_stepPortalButton.Executed)
      {
        TutorialManager.ExecuteStep(m_stepPortalButton, m_ownerPortalButton);
      }
    }
    else if (SceneSingleton<TutorialView>.Instance.Viewing && !m_stepHamburgerToEvolve.Executed)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
      m_stepHamburgerToEvolve.Executed = true;
      if (!m_stepMonsterCollectionButton.Executed)
      {
        TutorialManager.ExecuteStep(m_stepMonsterCollectionButton, m_ownerMonsterCollectionButton);
      }
    }
  }

  public void PortalButtonClicked()
  {
    // This only closes the hint; Finish marks m_stepPortalButton executed when it is the step
    // being shown.
    if (SceneSingleton<TutorialView>.Instance.Viewing && !m_stepPortalButton.Executed)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
    }
  }

  public void MonsterCollectionClicked()
  {
    if (SceneSingleton<TutorialView>.Instance.Viewing && !m_stepMonsterCollectionButton.Executed)
    {
      SceneSingleton<TutorialView>.Instance.Finish();
    }
  }
}
