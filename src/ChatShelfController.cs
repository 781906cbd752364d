/*
 * Opens a chat shelf by activating it and setting the animator's OpenChat flag. Closing clears the
 * flag, then deactivates the shelf after a short delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChatShelfController : MonoBehaviour {
	public Animator shelf_animator;
	public GameObject shelf_object;

	public void ExpandChat() {
		shelf_object.SetActive (true);
		shelf_animator.SetBool ("OpenChat",true);
	}

	public void CloseChat() {
		StartCoroutine (ClosingingShelf ());
	}

	IEnumerator ClosingingShelf() {
		shelf_animator.SetBool ("OpenChat", false);
		// The 0.33 s wait lets the closing animation run before the object is hidden.
		yield return new WaitForSeconds (0.33f);
		shelf_object.SetActive (false);
	}
}
