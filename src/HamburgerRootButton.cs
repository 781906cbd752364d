/*
 * Opens and closes the menu by firing one animator trigger that toggles it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MelriLor.Core;

public class HamburgerRootButton : MonoBehaviour
{
	[SerializeField]
	private Animator m_animator;
	[SerializeField]
	private GameObject m_panel;

	public void ToggleOpenClose()
	{

		m_animator.SetTrigger("Hamburger");
	}

	public void Close()
	{
		// Fires only while the panel shows, since the same trigger would otherwise open it.
		if (m_panel.activeSelf == true)
		{
			ToggleOpenClose();
		}
	}

}
