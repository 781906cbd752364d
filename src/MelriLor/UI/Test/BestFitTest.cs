/*
 * Resizes an assigned RectTransform to a random width and height between two configured size
 * vectors whenever RandomResize is called.
 */
using UnityEngine;


namespace MelriLor.UI.Test
{
    public class BestFitTest : MonoBehaviour
    {
        [SerializeField] private RectTransform m_bestFitTextRect;
        [SerializeField] private Vector2 m_minSize;
        [SerializeField] private Vector2 m_maxSize;


        public void RandomResize()
        {
            // Each axis is drawn independently with the float overload of Random.Range, so both
            // bounds are inclusive.
            Vector2 randomSize = new Vector2(
                Random.Range(m_minSize.x, m_maxSize.x),
                Random.Range(m_minSize.y, m_maxSize.y)
            );

            // Sizing through the current anchors sets each axis length directly, whatever anchor
            // setup the rect has.
            m_bestFitTextRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, randomSize.x);
            m_bestFitTextRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, randomSize.y);
        }
    }
}
