/*
 * Static entry points that send a tutorial step to the scene's TutorialView, anchored on a
 * TutorialObject. The attacker overloads search the MonsterCard or MonsterPortrait components
 * under a container. They highlight the first match by class or identifier, or the matching card
 * with the lowest current health. ExecuteStepOnce and the ExecuteStep overloads act only while the
 * TutorialManager singleton exists; the add and evolve variants do not check it.
 */
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;

public class TutorialManager : Singleton<TutorialManager>
{
  public void Init()
  {
    MM.Log.Info("Tutorial Initialised");
  }

  public static void ExecuteStepOnce(TutorialStep step, TutorialObject tutorialObject = null)
  {
    // Steps whose stored ExecutedOnce flag is set are skipped, but this method never sets that
    // flag itself.
    if (Singleton<TutorialManager>.Exists && !step.ExecutedOnce)
    {
      SceneSingleton<TutorialView>.Instance.Show(tutorialObject, step);
    }
  }

  public static void ExecuteStep(TutorialStep step, TutorialObject tutorialObject = null)
  {
    if (Singleton<TutorialManager>.Exists)
    {
      SceneSingleton<TutorialView>.Instance.Show(tutorialObject, step);
    }
  }

  public static void ExecuteStep(Transform container, TutorialStepSelectAttacker step, bool isSkillButton = false)
  {
    if (Singleton<TutorialManager>.Exists)
    {
      // WithLeastHealth takes priority, and isSkillButton is then ignored.
      if (step.WithLeastHealth)
      {
        ExecuteStepLeastHealth(container, step);
      }
      else
      {
        ExecuteStepMonsterClass(container, step, isSkillButton);
      }
    }
  }

  public static void ExecuteStepAddMonster(Transform container, TutorialStepSelectAttacker step)
  {
    // Portraits are searched in hierarchy order and the first whose class equals step.MonsterClass
    // is shown; here AI.Class.None is not treated as a wildcard. If no portrait matches, nothing
    // is shown.
    var portraits = container.GetComponentsInChildren<MonsterPortrait>();
    foreach (var portrait in portraits)
    {
      var _class = AI.EnumConverter.GetClass(portrait.Monster.Subtype.Subtype);
      if (_class == step.MonsterClass)
      {
        SceneSingleton<TutorialView>.Instance.Show(portrait.TutorialEntireCard, step);
        break;
      }
    }
  }
  
 
  
  public static void ExecuteStepEvolveMonster(Transform container, TutorialStepSelectAttacker step, string monsterIdentifier)
  {
    var portraits = container.GetComponentsInChildren<MonsterPortrait>();
    foreach (var portrait in portraits)
    {
      var _class = AI.EnumConverter.GetClass(portrait.Monster.Subtype.Subtype);
      // The choice rests on the identifier alone; the class computed above plays no part in it.
      if (portrait.Monster.MonsterIdentifier == monsterIdentifier)
      {
        SceneSingleton<TutorialView>.Instance.Show(portrait.TutorialEntireCard, step);
        break;
      }
    }
  }

  static void ExecuteStepMonsterClass(Transform container, TutorialStepSelectAttacker step, bool isSkillButton = false)
  {
    var cards = container.GetComponentsInChildren<MonsterCard>();
    foreach (var card in cards)
    {
      var _class = AI.EnumConverter.GetClass(card.Monster.Definition.Subtype.Subtype);
      // A MonsterClass of None accepts every card, so the first card in the container is used.
      if ( step.MonsterClass == AI.Class.None || _class == step.MonsterClass)
      {
        if (isSkillButton)
        {
          SceneSingleton<TutorialView>.Instance.Show(card.SkillButton, step);
        }
        else
        {
          SceneSingleton<TutorialView>.Instance.Show(card.TutorialEntireCard, step);
        }
        break;
      }
    }
  }

  static void ExecuteStepLeastHealth(Transform container, TutorialStepSelectAttacker step)
  {
    var cards = container.GetComponentsInChildren<MonsterCard>();
    MonsterCard chosenCard = null;
    foreach (var card in cards)
   {
      var _class = AI.EnumConverter.GetClass(card.Monster.Definition.Subtype.Subtype);
      if (step.MonsterClass == AI.Class.None || _class == step.MonsterClass)
      {
        if (chosenCard == null)
        {
          chosenCard = card;
        }
        else
        {
          // Strict less-than keeps the earlier card on a tie; for example, matching cards with
          // health 30, 20 and 20 pick the first card with 20.
          if (card.Monster.Health.CurrentHealth < chosenCard.Monster.Health.CurrentHealth)
          {
            chosenCard = card;
          }
        }
      }
    }
    // If no card matches, chosenCard is null here and nothing is shown.
    if (chosenCard != null)
    {
      SceneSingleton<TutorialView>.Instance.Show(chosenCard.TutorialEntireCard, step);
    }
  }
}
