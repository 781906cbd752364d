// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and IMaterialModifier (Unity UI): colour, material and raycast flag kept; no mesh is built.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		Color m_Color = Color.white;
		[SerializeField]
		bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set
			{
				m_Material = value;
				SetMaterialDirty();
			}
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		public int depth
		{
			// Unity reads the canvas renderer's depth, which differs per graphic; here every
			// graphic under a canvas gets 0, and any other gets -1.
			get { return canvas == null ? -1 : 0; }
		}

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
			SetMaterialDirty();
		}

		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetMaterialDirty()
		{
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
