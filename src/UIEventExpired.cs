/*
 * Shows and hides an event-expired panel, and tells the events UI to exit when closed.
 */
using UnityEngine;

public class UIEventExpired : MonoBehaviour {
  [SerializeField]
  private UIEvents m_context;

  public void Show() {
    this.gameObject.SetActive( true );
  }

  public void UIClose() {
    this.gameObject.SetActive( false );
    m_context.ExitEvent();
  }
}
