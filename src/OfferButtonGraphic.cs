/*
 * Drives an Animator's Pressed flag from pointer events. A press sets it and leaving clears it.
 * Re-entering while still held sets it again, so dragging off and back brings back the pressed
 * look.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OfferButtonGraphic : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler
{


	[SerializeField]
	protected Animator m_animator;

	private bool m_heldDown;

	public void OnPointerDown(PointerEventData eventData)
	{
		m_heldDown = true;
		m_animator.SetBool("Pressed", true);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!m_heldDown)
		{
			return;
		}
		m_animator.SetBool("Pressed", true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_animator.SetBool("Pressed", false);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_heldDown = false;
	}
}
