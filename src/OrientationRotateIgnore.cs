/*
 * Turns its object 90 degrees against a parent OrientationRotateLayout's turn, starting from that
 * layout's current state.
 */
using UnityEngine;

public class OrientationRotateIgnore : MonoBehaviour {
	
	[SerializeField] bool m_portrait;



	void Start()
	{
		var orientationRotate = GetComponentInParent<OrientationRotateLayout>();
		if (orientationRotate)
		{
			m_portrait = orientationRotate.Portrait;
		}
	}


	public void Orientate(bool portrait)
	{
		if (portrait != m_portrait)
		{
			Vector3 rot = new Vector3(0.0f, 0.0f, portrait ? -90f : 90f);
			transform.Rotate(rot);

			m_portrait = portrait;
		}
	}
}
