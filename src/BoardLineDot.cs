/*
 * Board line dot whose glow sprite colour can be changed at runtime.
 */
using UnityEngine;

public class BoardLineDot : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer m_glow;

    [SerializeField]
    private SpriteRenderer m_dot;

    public void SetGlowColor(Color color)
    {
        m_glow.color = color;
    }
}
