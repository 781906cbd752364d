/*
 * Shows a repeating countdown of m_duration seconds behind an inline image in a SmartText,
 * updating the text once per m_refreshInterval.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace MelriLor.UI.Test
{
    public class TimerCounter : MonoBehaviour
    {
        [SerializeField] private SmartText m_text;
        [SerializeField] private string m_image = "timer";
        [SerializeField] private float m_refreshInterval = 0.2f;
        [SerializeField] private float m_duration = 60f;

        private string m_format;

        void Start()
        {
            // The fields are zero-padded minutes, seconds and milliseconds, so 75.5 seconds left
            // shows as "01:15:500".
            m_format = "<img=" + m_image + "/> {0:00}:{1:00}:{2:000}";
            StartCoroutine(DoCountDownCoroutine());
        }

        private IEnumerator DoCountDownCoroutine()
        {
            float endTime = Time.time + m_duration;
            float nextRefreshTime = Time.time;
            while(true)
            {
                // Waits until the next refresh time, which advances by a fixed step so updates
                // stay on a regular schedule.
                yield return new WaitWhile(() => { return nextRefreshTime > Time.time; });

                float timeLeft = endTime - Time.time;
                if (timeLeft < 0)
                    endTime += m_duration;

                System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(timeLeft);
                m_text.text = string.Format(m_format, timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
            
                nextRefreshTime += m_refreshInterval;
            }

        }

    }
}
