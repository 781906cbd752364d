/*
 * A GraphicRaycaster that, while CanBlock is set, returns no hits from this canvas when the
 * pointer is over any registered TutorialObject, and otherwise raycasts as usual. Emptying the
 * hits over a target lets the pointer reach what lies beneath this canvas. TutorialView adds
 * targets when it shows an indicator, and Clear empties them and stops the blocking.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialRaycaster : GraphicRaycaster
{
  public bool CanBlock;

  List<TutorialObject> m_tutorialObjects = new List<TutorialObject>();

  public void AddTarget(TutorialObject tutorialObject)
  {
    // Null targets are dropped, so IsOver is never called on a missing object.
    if (tutorialObject != null)
      m_tutorialObjects.Add(tutorialObject);
  }

  public void Clear()
  {
    m_tutorialObjects.Clear();
    CanBlock = false;
  }

  public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
  {
    if (CanBlock)
    {
      for (int i = 0; i < m_tutorialObjects.Count; i++)
      {
        var tutorialObject = m_tutorialObjects[i];
        if (tutorialObject.IsOver())
        {
          resultAppendList.Clear();
          return;
        }
      }
    }
    base.Raycast(eventData, resultAppendList);
  }
}
