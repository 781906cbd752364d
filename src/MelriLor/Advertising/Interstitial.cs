/*
 * Base interstitial ad for providers to subclass; here Show returns false and Destroy does
 * nothing. Every assignment to State runs OnStateChanged, which raises Finished on each assignment
 * of Finished, even when State already held that value.
 */
using System;

namespace MelriLor.Advertising
{
    public class Interstitial
    {
        public enum AdState
        {
            Invalid,
            Loading,
            Ready,
            Showing,
            Shown,
            Finished,
        }

        public string Provider { get; protected set; }

        public string Error { get; protected set; }

        public bool Clicked { get; protected set; }

        public bool TestAd { get; protected set; }

        private AdState m_state;
        public AdState State
        {
            get { return m_state; }
            set 
            {
                m_state = value;
                OnStateChanged();
            }
        }

        public event Action<Interstitial> Finished;

        public Interstitial()
        {
            // Going through the property runs OnStateChanged, which ignores Invalid.
            State = AdState.Invalid;
        }

        public virtual bool Show()
        {
            return false;
        }

        // This is used as an acknowledgment from the game logic that this interstitial
        // has been clicked.
        public virtual void OnClicked()
        {
            Clicked = true;
        }

        public virtual void Destroy()
        {
        }

        /// <summary>
        /// Only Finished has a case; the other states change nothing beyond the stored value.
        /// </summary>
        private void OnStateChanged()
        {
            switch (State)
            {
                case AdState.Finished:
                {
                    if(Finished != null)
                    {
                        Finished(this);
                    }
                    break;
                }
            }
        }
    }
}
