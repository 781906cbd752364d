/*
 * Exposes its serialized background RectTransform read-only through Bounds.
 */
using UnityEngine;
using UnityEngine.UI;

public class BootScreenBackground : MonoBehaviour
{
    public RectTransform Bounds { get { return m_backgroundBounds; } }

    [SerializeField]
    private RectTransform m_backgroundBounds;
}
