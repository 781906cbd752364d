/*
 * Steps through an array of conversation strings with a fade effect. MoveToNext starts a coroutine
 * that fades the current line out, swaps in the next string and fades it in character by
 * character. A call made while fading in switches to a short fixed-duration finish. m_state links
 * the public call to the running coroutine, and calls made in other non-idle states are ignored.
 */
using UnityEngine;
using System.Collections;

namespace MelriLor.UI.Test
{
    public class RPGText : MonoBehaviour
    {
        enum State
        {
            Idle,
            FadingOut,
            FadingIn,
            SpeedFading
        };

        [SerializeField] private SmartText m_text;
        [SerializeField] private SmartTextFadeFX m_fadeFX;
        [SerializeField] private string[] m_conversations;
        [SerializeField] private float m_fadeInSpeed = 10;
        [SerializeField] private float m_fastFadeInDuration = 1f;
        [SerializeField] private float m_fadeOutDuration = 1f;
        
        private State m_state;
        /// <summary>
        /// -1 means nothing has been shown yet, so the first transition skips the fade-out.
        /// </summary>
        private int m_currConversation = -1;

        void Start()
        {
            m_text.text = string.Empty;
            MoveToNext();
        }
        
        public void MoveToNext()
        {
            if (m_state == State.Idle)
            {
                StartCoroutine(DoMoveToNextCoroutine());
                return;
            }

            if(m_state == State.FadingIn)
            {
                // The coroutine checks this flag after each frame of the fade-in loop and then
                // switches to the fast finish.
                m_state = State.SpeedFading;
            }
        }

        private IEnumerator DoMoveToNextCoroutine()
        {
            if(m_currConversation > -1)
            {
                m_state = State.FadingOut;

                float fadeOffsetStart = m_fadeFX.FadeOffset;
                // The fade-out moves FadeOffset from wherever it currently is up to 1.
                float fadeOffsetGap = 1 - fadeOffsetStart;
                float fadeTimeStart = Time.time;
                float fadeTimeEnd = fadeTimeStart + m_fadeOutDuration;
                while(fadeTimeEnd > Time.time)
                {
                    float alpha = (Time.time - fadeTimeStart) / m_fadeOutDuration;
                    m_fadeFX.FadeOffset = fadeOffsetStart + fadeOffsetGap * alpha;
                    m_fadeFX.Refresh();
                    yield return null;
                }
            }

            m_state = State.FadingIn;

            // The index wraps to 0 after the last conversation. An empty array would divide by
            // zero here.
            m_currConversation = (m_currConversation + 1) % m_conversations.Length;
            m_text.text = m_conversations[m_currConversation];
            m_fadeFX.FadeOffset = 0;

            yield return null; // need to wait for next frame to assert exact character count

            float fadeOffsetStart2 = 0;
            float fadeOffsetGap2 = m_fadeFX.FullyVisibleOffset;
            float fadeTimeStart2 = Time.time;
            // The fade-in duration scales with text length: 40 characters at a speed of 10 give 4
            // seconds.
            float fadeDutation = m_text.cachedSmartTextGenerator.CharacterCount / m_fadeInSpeed;
            float fadeTimeEnd2 = fadeTimeStart2 + fadeDutation;
            while(fadeTimeEnd2 > Time.time)
            {
                float alpha = (Time.time - fadeTimeStart2) / fadeDutation;
                m_fadeFX.FadeOffset = fadeOffsetStart2 + fadeOffsetGap2 * alpha;
                m_fadeFX.Refresh();
                yield return null;

                if(m_state == State.SpeedFading)
                    break;
            }

            // The remaining gap is covered in m_fastFadeInDuration. If the offset was at 0.3 of a
            // full 1.0, it moves from 0.3 to 1.0 over that time.
            if (m_state == State.SpeedFading && m_fadeFX.FadeOffset < fadeOffsetGap2)
            {
                float fadeOffsetStart3 = m_fadeFX.FadeOffset;
                fadeOffsetGap2 -= fadeOffsetStart3;
                float fadeTimeStart3 = Time.time;
                float fadeTimeEnd3 = fadeTimeStart3 + m_fastFadeInDuration;
                while (fadeTimeEnd3 > Time.time)
                {
                    float alpha = (Time.time - fadeTimeStart3) / m_fastFadeInDuration;
                    m_fadeFX.FadeOffset = fadeOffsetStart3 + fadeOffsetGap2 * alpha;
                    m_fadeFX.Refresh();
                    yield return null;
                }
            }

            // Going back to Idle lets the next MoveToNext start a new transition.
            m_state = State.Idle;
        }
    
    }
}
