/*
 * Popup whose Open shows or hides the element chart as NUF.ElementChartEnabled decides, then
 * returns true.
 */
using UnityEngine;

public class SelectMonsterScreen : Popup, IPopupOpener
{
    [SerializeField] private GameObject m_chart;

    public bool Open()
    {
        // Show/Hide element chart
        m_chart.SetActive(NUF.ElementChartEnabled());
        
        return true;
    }
}
