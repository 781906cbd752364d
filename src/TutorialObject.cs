/*
 * Marks a UI rect that a tutorial step can target and reports whether the pointer is over it.
 * IsOver reads the single touch, or otherwise the mouse position. It tests the point against
 * RectTransform with the window camera, then the main camera, then no camera, and accepts the
 * first hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialObject : MonoBehaviour
{
  public RectTransform RectTransform;

  Camera m_camera;
  Camera m_cameraMain;
  PointerEventData m_eventData;

  void Awake()
  {
    m_camera = SceneSingleton<WindowManager>.Instance.Camera;
    m_cameraMain = Camera.main;
  }

  public bool IsOver()
  {
    Vector2 position = Vector2.zero;
    // With zero touches or more than one, the mouse position is used instead.
    if (Input.touchSupported && Input.touchCount == 1)
    {
      position = Input.GetTouch(0).position;
    }
    else
    {
      position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
    }
    var result = RectTransformUtility.RectangleContainsScreenPoint(RectTransform, position, m_camera);

    if (!result)
    {
      result = RectTransformUtility.RectangleContainsScreenPoint(RectTransform, position, m_cameraMain);
    }

    if (!result)
    {
      // A null camera is the form used for screen-space overlay canvases.
      result = RectTransformUtility.RectangleContainsScreenPoint(RectTransform, position, null);
    }

    return result;
  }
}
