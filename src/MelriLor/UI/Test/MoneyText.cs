/*
 * Displays a money amount behind an inline image in a SmartText and animates the number toward
 * each new total. AddMoney changes the real amount and restarts a coroutine. The coroutine moves
 * the shown value linearly from the current display to the target over m_changeDuration, redrawing
 * at most once per m_refreshInterval.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace MelriLor.UI.Test
{
    public class MoneyText : MonoBehaviour
    {
        [SerializeField] private SmartText m_text;
        [SerializeField] private string m_image = "gold";
        [SerializeField] private float m_refreshInterval = 0.2f;
        [SerializeField] private float m_changeDuration = 0.5f;
        [SerializeField] private int m_initialAmount = 1000;

        private string m_format;
        private int m_visualValue;
        private int m_money;

        void Awake()
        {
            // "#,0" inserts group separators for the current culture, so 12345 shows as something
            // like "12,345".
            m_format = "<img=" + m_image + "/> {0:#,0}";
            m_visualValue = m_money = m_initialAmount;
            m_text.text = string.Format(m_format, m_money);
        }

        public void AddMoney(int amount)
        {
            m_money += amount;
            if (m_money < 0)
                m_money = 0;

            // Stops any animation in progress. The new one starts from the value currently shown,
            // not the previous target.
            StopAllCoroutines();
            StartCoroutine(DoNumberAnimationCoroutine());
        }

        private IEnumerator DoNumberAnimationCoroutine()
        {
            float invChangeDuration = 1f / m_changeDuration;
            float startTime = Time.time;
            float endTime = startTime + m_changeDuration;
            float nextRefreshTime = startTime;

            int startValue = m_visualValue;
            while(Time.time < endTime)
            {
                float alpha = (Time.time - startTime) * invChangeDuration;

                // With a start of 1000, a target of 2000 and alpha 0.25, the display reads 1250.
                // The int cast truncates toward zero.
                m_visualValue = startValue + (int)((m_money - startValue) * alpha);
                m_text.text = string.Format(m_format, m_visualValue);

                yield return new WaitWhile(() => { return nextRefreshTime > Time.time; });
                nextRefreshTime += m_refreshInterval;
            }

            // Snaps to the exact amount once time runs out, because the last loop step stops short
            // of alpha 1.
            m_visualValue = m_money;
            m_text.text = string.Format(m_format, m_visualValue);
        }
    }
}
