/*
 * Base class for power gem visual effects. Construct copies the gem's row, column, match size and
 * element, plus the match bounds. It then works out which board edges the effect reaches.
 * Subclasses use those flags and the snap helpers to place extra pieces on the edges of the board
 * FX mask.
 */
using UnityEngine;
using Blocks;

public class PowerGemLaunchEffect : MonoBehaviour {

	[HideInInspector]
	protected int m_row;

	[HideInInspector]
	protected int m_column;

	[HideInInspector]
	protected int m_size;

	[HideInInspector]
	protected Element.Type m_element;

	[HideInInspector]
	protected MatchBounds m_matchBounds;

	[HideInInspector]
	protected ReachesBoundary m_reach;

	/// <summary>
	/// One flag for each board edge the effect touches or passes.
	/// </summary>
	public class ReachesBoundary {
		public bool Top;
		public bool Bottom;
		public bool Left;
		public bool Right;
	}

	[SerializeField]
	protected string m_textureOverride;

	public virtual PowerGemLaunchEffect Construct(PowerGem gem, MatchBounds bounds) {
		m_row = gem.Gem.Row;
		m_column = gem.Gem.Column;
		m_size = (int)gem.MatchSize;
		m_element = gem.Gem.Element.Identifier;
		m_matchBounds = bounds;
		// This must run after m_row and m_column are set, because the boundary check reads them.
		m_reach = CheckEffectReachesBoardBoundary(bounds);
		return this;
	}


	public virtual void PlayEffect() {
	}

	public static Vector3 SnapToHorizontalFXBounds(Vector3 origPosition, bool left) {
		MeshRenderer rend = SceneSingleton<Board>.Instance.BoardFXMask.GetComponent<MeshRenderer>();
		Bounds bounds = rend.bounds;
		Vector3 snappedPosition = new Vector3(origPosition.x, origPosition.y, origPosition.z);

		// Only x changes, moving to the mask renderer's left or right world edge; y and z stay as
		// given.
		snappedPosition.x = left ?
		bounds.min.x :
		bounds.max.x;

		return snappedPosition;
	}

	public static Vector3 SnapToVerticalFXBounds(Vector3 origPosition, bool top) {
		MeshRenderer rend = SceneSingleton<Board>.Instance.BoardFXMask.GetComponent<MeshRenderer>();
		Bounds bounds = rend.bounds;
		Vector3 snappedPosition = new Vector3(origPosition.x, origPosition.y, origPosition.z);

		snappedPosition.y = 
		top ?
		bounds.max.y :
		bounds.min.y;

		return snappedPosition;
	}

	public ReachesBoundary CheckEffectReachesBoardBoundary(MatchBounds bounds) {
		BoardLayouts layout = SceneSingleton<Board>.Instance.BoardLayouts;
		ReachesBoundary b = new ReachesBoundary();

		// Horizontal
		if (bounds.ExtentsHorizontal.sqrMagnitude > 0) {
			// An axis with zero extents is skipped, and its flags stay false. A bomb of radius 1
			// at column 0 gives left -1, so Left is set. A row effect's full-width extent sets
			// both Left and Right for every column.
			float left = (m_column - bounds.ExtentsHorizontal.x);
			float right = (m_column + bounds.ExtentsHorizontal.x);

			if (left <= 0) {
				b.Left = true;
			}

			if (right >= layout.Width - 1) {
				b.Right = true;
			}
		}

		// Vertical
		if (bounds.ExtentsVertical.sqrMagnitude > 0) {
			float bottom = (m_row - bounds.ExtentsVertical.y);
			float top = (m_row + bounds.ExtentsVertical.y);

			if (bottom <= 0) {
				b.Bottom = true;
			}

			if (top >= layout.Height - 1) {
				b.Top = true;
			}
		}

		return b;
	}

	/// <summary>
	/// Does nothing when the object has no MaterialProperties component.
	/// </summary>
	public void UpdateMaterialProperty(Texture texture, GameObject gameObject) {
		MaterialProperties props = gameObject.GetComponent<MaterialProperties>();
		if (props != null) {
			MaterialProperties.MaterialProperty prop = new MaterialProperties.MaterialProperty(m_textureOverride, texture);
			props.AddProperty(prop);
			props.UpdateProperties();
		}
	}
}
