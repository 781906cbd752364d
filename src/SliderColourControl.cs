/*
 * Colours m_image by sampling m_gradient at the value passed to ValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderColourControl : MonoBehaviour
{
    public Image m_image;
    public Gradient m_gradient;

    public void ValueChanged(float value)
    {
        m_image.color = m_gradient.Evaluate(value);
    }
}
