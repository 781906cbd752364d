/*
 * Displays an integer interpolated between m_min and m_max by m_tween, which an animation or the
 * editor can drive. The text is rewritten only when that integer changes, and this also runs in
 * edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TextValueAnimator : MonoBehaviour
{
    [SerializeField]
    private Text m_text = null;
    [SerializeField]
    private int m_min = 0;
    [SerializeField]
    private int m_max = 100;
    public float m_tween = 0;

    public string m_formatting = "{0:#,0}";
    
    public int ActiveValue { get; private set; }

    private void Awake()
    {
        m_text.text = "0";
        ActiveValue = 0;
    }

    public void SetRange(int min, int max)
    {
        m_min = min;
        m_max = max;
    }

    public void Update()
    {
        // The cast truncates. For example, min 0, max 100 and tween 0.255 give 25.
        int currentValue = m_min + (int)((m_max - m_min) * m_tween);
        if(currentValue == ActiveValue)
        {
            return;
        }
        
        m_text.text = LocalizationUtils.Format(m_formatting, currentValue);
        ActiveValue = currentValue;
    }
}
