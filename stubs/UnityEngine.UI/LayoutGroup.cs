// Stand-in for UnityEngine.UI.LayoutGroup, HorizontalOrVerticalLayoutGroup and GridLayoutGroup (Unity UI): settings kept, children gathered; nothing is moved.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

		protected List<RectTransform> rectChildren
		{
			get { return m_RectChildren; }
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			foreach (Transform child in transform)
			{
				// Unity also skips children whose ILayoutIgnorer sets ignoreLayout, while this
				// stub keeps every active RectTransform child.
				if (child is RectTransform rect && child.gameObject.activeInHierarchy)
				{
					m_RectChildren.Add(rect);
				}
			}
		}

		public abstract void CalculateLayoutInputVertical();

		public abstract void SetLayoutHorizontal();

		public abstract void SetLayoutVertical();

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
			{
				return;
			}
			// Unity also marks the layout for rebuild after a change; here only the field is set,
			// so nothing is laid out again.
			currentValue = newValue;
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField]
		protected float m_Spacing;

		public float spacing
		{
			get { return m_Spacing; }
			set { SetProperty(ref m_Spacing, value); }
		}

		protected void CalcAlongAxis(int axis, bool isVertical)
		{
		}

		protected void SetChildrenAlongAxis(int axis, bool isVertical)
		{
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible = 0,
			FixedColumnCount = 1,
			FixedRowCount = 2
		}

		[SerializeField]
		protected Vector2 m_CellSize = new Vector2(100f, 100f);
		[SerializeField]
		protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField]
		protected Constraint m_Constraint = Constraint.Flexible;
		[SerializeField]
		protected int m_ConstraintCount = 2;

		public Vector2 cellSize
		{
			get { return m_CellSize; }
			set { SetProperty(ref m_CellSize, value); }
		}

		public Vector2 spacing
		{
			get { return m_Spacing; }
			set { SetProperty(ref m_Spacing, value); }
		}

		public Constraint constraint
		{
			get { return m_Constraint; }
			set { SetProperty(ref m_Constraint, value); }
		}

		public int constraintCount
		{
			get { return m_ConstraintCount; }
			set { SetProperty(ref m_ConstraintCount, Mathf.Max(1, value)); }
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
}
