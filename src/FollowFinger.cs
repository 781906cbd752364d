/*
 * Keeps the pointer object on the mouse position every frame and shows it only while the primary
 * button is held; the screen-space position is copied straight into the transform.
 */
using UnityEngine;

public class FollowFinger : MonoBehaviour
{
	public GameObject pointer;

	private void Awake()
	{
		pointer.SetActive(false);
	}

	private void Update()
	{
		pointer.transform.position = Input.mousePosition;
		if (Input.GetMouseButtonDown(0))
			pointer.SetActive(true);
		if (Input.GetMouseButtonUp(0))
			pointer.SetActive(false);
	}
}
