/*
 * Sets the Animator's Pressed flag while the mouse is held down on this object's collider.
 */
using UnityEngine;

public class ReviveButtonCollider : MonoBehaviour 
{

	Animator m_animator;

	void Awake()
	{
		m_animator = GetComponent<Animator>();
	}
	
	void OnMouseDown()
	{
		m_animator.SetBool("Pressed", true);
	}

	void OnMouseUp()
	{
		m_animator.SetBool("Pressed", false);
	}
}
