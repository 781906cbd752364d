/*
 * A layout group that places no children but turns its whole object 90 degrees when the screen
 * switches between portrait and landscape, checked on each horizontal layout-input pass. Child
 * OrientationRotateIgnore components are told before the turn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


[AddComponentMenu("Layout/Orientation Rotate Layout", 150)]
public class OrientationRotateLayout : LayoutGroup
{
	/// <summary>
	/// Turns are relative, so this serialized value must describe the object's current rotation, or
	/// each flip starts from the wrong state.
	/// </summary>
	[SerializeField] bool m_portrait;
	public bool Portrait {get { return m_portrait; }}

	protected OrientationRotateLayout()
	{
	}

	bool PortraitOrientation()
	{
		return Screen.width < Screen.height;
	}

	public override void CalculateLayoutInputHorizontal()
	{
		bool portrait = PortraitOrientation();
		if (portrait != m_portrait)
		{
			Vector3 rot = new Vector3(0.0f, 0.0f, portrait ? 90f : -90f);

			OrientationRotateIgnore[] orientationRotate = gameObject.GetComponentsInChildren<OrientationRotateIgnore>();
			for (int i = 0; i < orientationRotate.Length; i++)
			{
				orientationRotate[i].Orientate(portrait);
			}

			RectTransform containerRectTransform = transform as RectTransform;

			if (portrait)
			{
				containerRectTransform.sizeDelta = Vector2.zero;
			}
			else
			{
				// Reads the height before the turn, so a height of 600 gives a sizeDelta of (-300,
				// 300).
				containerRectTransform.sizeDelta = new Vector2(-containerRectTransform.rect.height / 2, containerRectTransform.rect.height / 2);
			}

			transform.Rotate(rot);

			m_portrait = portrait;
		}
	}

	
	public override void CalculateLayoutInputVertical()
	{
		
	}

	public override void SetLayoutHorizontal()
	{

	}
	
	public override void SetLayoutVertical()
	{
		
	}
}
