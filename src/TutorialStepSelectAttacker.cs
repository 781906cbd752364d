/*
 * A step that targets monster cards by MonsterClass, choosing the one with the lowest health when
 * WithLeastHealth is set.
 */
using UnityEngine;

public class TutorialStepSelectAttacker : TutorialStep
{
  public AI.Class MonsterClass;
  public bool WithLeastHealth;
}
