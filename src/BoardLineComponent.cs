/*
 * Exposes a board line's main and glow LineRenderers, both assigned in the inspector, as read-only
 * properties.
 */
using UnityEngine;

public class BoardLineComponent : MonoBehaviour
{
    [SerializeField]
    private LineRenderer m_lineRenderer;

    [SerializeField]
    private LineRenderer m_lineGlowRenderer;

    public LineRenderer LineRenderer
    {
        get { return m_lineRenderer; }
    }

    public LineRenderer LineGlowRenderer
    {
        get { return m_lineGlowRenderer; }
    }
}
