/*
 * Works like LandscapePortraitLayoutGroup, but picks column or row from the world-space bounds of
 * its own RectTransform instead of the screen, so it follows the space its parent gives it.
 */
using UnityEngine;
using UnityEngine.UI;


[AddComponentMenu("Layout/Vertical or Horizontal Layout Group", 150)]
public class VerticalHorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
	[SerializeField] protected bool m_swapAxis = false;

	protected VerticalHorizontalLayoutGroup()
	{
	}

	public bool swapAxis { get { return m_swapAxis; } set { SetProperty(ref m_swapAxis, value); } }

	bool CalculateIfVertical()
	{
		RectTransform retTran = transform as RectTransform;
		Bounds bounds = retTran.GetWorldSpaceBounds();

		// Equal width and height give false in both branches, so children form a row.
		return m_swapAxis ? bounds.size.x > bounds.size.y : bounds.size.x < bounds.size.y;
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
