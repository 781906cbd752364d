/*
 * Lays children out in one row or column, choosing the axis from the screen's shape on every
 * layout pass: a column in portrait and a row in landscape, or the reverse when swapAxis is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


[AddComponentMenu("Layout/Landscape or Portrait Layout Group", 150)]
public class LandscapePortraitLayoutGroup : HorizontalOrVerticalLayoutGroup
{
	[SerializeField] protected bool m_swapAxis = false;

	protected LandscapePortraitLayoutGroup()
	{
	}

	public bool swapAxis { get { return m_swapAxis; } set { SetProperty(ref m_swapAxis, value); } }

	/// <summary>
	/// On a square screen both branches give false, so children form a row; at 1080x1920 without
	/// swap the result is a column.
	/// </summary>
	bool CalculateIfVertical()
	{
		return m_swapAxis ? Screen.width > Screen.height : Screen.width < Screen.height;
	}

	public override void CalculateLayoutInputHorizontal()
	{
		base.CalculateLayoutInputHorizontal();
		CalcAlongAxis(0, CalculateIfVertical());
	}

	public override void CalculateLayoutInputVertical()
	{
		CalcAlongAxis(1, CalculateIfVertical());
	}

	public override void SetLayoutHorizontal()
	{
		SetChildrenAlongAxis(0, CalculateIfVertical());
	}

	public override void SetLayoutVertical()
	{
		SetChildrenAlongAxis(1, CalculateIfVertical());
	}
}
