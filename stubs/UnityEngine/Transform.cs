// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the hierarchy, sibling order and local/world
// position, rotation and scale. No layout: a RectTransform only keeps its rect values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal void CopyLocalFrom(Transform other)
		{
			m_localPosition = other.m_localPosition;
			m_localRotation = other.m_localRotation;
			m_localScale = other.m_localScale;
			(this as RectTransform)?.CopyRectFrom(other as RectTransform);
		}

		internal void SetParentRaw(Transform parent)
		{
			m_parent?.m_children.Remove(this);
			m_parent = parent;
			parent?.m_children.Add(this);
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		internal Transform Root
		{
			get { return m_parent == null ? this : m_parent.Root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent)
			{
				return;
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			SetParentRaw(p);
			if (p == null)
			{
				gameObject.m_scene = SceneManagement.SceneManager.GetActiveScene();
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
				m_localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
			}
			if (!wasActive && gameObject.activeInHierarchy)
			{
				gameObject.ActivateTree();
			}
		}

		static float Div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}

		public int GetSiblingIndex()
		{
			// A root transform always gives 0 here. In Unity a root's index is its place among the
			// scene's root objects, so every root in this stub reads as first.
			return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// For a root transform this stub does nothing. Unity instead moves the root within the
			// scene's list of root objects.
			if (m_parent == null)
			{
				return;
			}
			List<Transform> siblings = m_parent.m_children;
			siblings.Remove(this);
			siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), this);
		}

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.m_children.FirstOrDefault(c => c.name == part);
				if (current == null)
				{
					return null;
				}
			}
			return current;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToList().GetEnumerator();
		}

		// Space ----------------------------------------------------------------------------------

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * new Vector3(1f, 0f, 0f); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return Matrix4x4.TRS(position, rotation, lossyScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(Vector3 translation)
		{
			position += TransformDirection(translation);
		}

		public void Rotate(Vector3 eulers)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
		}

		public void Rotate(float x, float y, float z)
		{
			Rotate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			// worldUp is never read here. In Unity it decides which way the result's up axis
			// points.
			if (direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(direction);
			}
		}
	}

	public sealed partial class RectTransform : Transform
	{
		/// <summary>
		/// The value is only stored and never moves localPosition. In Unity, changing
		/// anchoredPosition also moves the transform.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public enum Axis
		{
			Horizontal,
			Vertical
		}

		// The anchors stretch the rect by their spread times the parent's size; sizeDelta holds the rest.
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			RectTransform parentRect = parent as RectTransform;
			Vector2 parentSize = parentRect != null ? parentRect.rect.size : Vector2.zero;
			Vector2 delta = sizeDelta;
			if (axis == Axis.Horizontal)
			{
				delta.x = size - (anchorMax.x - anchorMin.x) * parentSize.x;
			}
			else
			{
				delta.y = size - (anchorMax.y - anchorMin.y) * parentSize.y;
			}
			sizeDelta = delta;
		}

		internal void CopyRectFrom(RectTransform other)
		{
			if (other == null)
			{
				return;
			}
			anchoredPosition = other.anchoredPosition;
			sizeDelta = other.sizeDelta;
			anchorMin = other.anchorMin;
			anchorMax = other.anchorMax;
			pivot = other.pivot;
		}

		public Rect rect
		{
			// Only sizeDelta and pivot are used: unlike Unity, the anchors' spread times the
			// parent's size is not added. For example, sizeDelta (0, 0) with anchors 0..1 gives a
			// zero-sized rect here, but the parent's full size in Unity.
			get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}
	}
}
