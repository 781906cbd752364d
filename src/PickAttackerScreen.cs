/*
 * Attacker-choice popup: Open shows the element chart according to the NUF flag and clears
 * Canceled, which Cancel sets for the caller.
 */
using UnityEngine;

public class PickAttackerScreen : Popup, IPopupOpener
{
    [SerializeField] private GameObject m_chart;

    public bool Canceled { get; private set; }

    public bool Open()
    {
        // Show/Hide element chart
        m_chart.SetActive(NUF.ElementChartEnabled());

        Canceled = false;
        return true;
    }

    public void Cancel()
    {
        Canceled = true;
    }
}
