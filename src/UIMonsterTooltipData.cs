/*
 * Holds a Monster and a screen position, both set only by the constructor.
 */
using MelriLor.UI;
using UnityEngine;

public class UIMonsterTooltipData
{
  public UIMonsterTooltipData(Monster monster, Vector3 screenPosition)
  {
    Monster = monster;
    ScreenPosition = screenPosition;
  }

  public Monster Monster
  {
    get;
    private set;
  }

  public Vector3 ScreenPosition
  {
    get;
    private set;
  }
}
