/*
 * Base banner ad object for providers to subclass. It holds the provider name, error, click and
 * test flags, the screen position and a State that starts at Invalid. Show, Hide, Refresh and
 * Destroy do nothing here. Height raises HeightChanged only when its value really changes.
 */
using System;

namespace MelriLor.Advertising
{
    public class Banner
    {
        public enum AdState
        {
            Invalid,
            Loading,
            Ready,
            Showing,
            Hidden,
        }

        public enum AdSize
        {
            Size_320x50,
            Size_300x250,
            Size_728x90,
            Size_160x600,
        }

        public enum AdPosition
        {
            TopLeft,
            TopCenter,
            TopRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
        }

        public string Provider { get; protected set; }

        public string Error { get; protected set; }

        public bool Clicked { get; protected set; }

        public bool TestAd { get; protected set; }

        /// <summary>
        /// Unlike the other properties, State has a public setter, so code outside subclasses can
        /// move the banner between states.
        /// </summary>
        public AdState State { get; set; }

        public AdPosition Position { get; protected set; }

        private float m_height;
        public float Height
        {
            get { return m_height; }
            set
            {
                // Setting the same height twice fires one event: 50 then 50 raises HeightChanged
                // only once.
                if (m_height != value)
                {
                    m_height = value;
                    if(HeightChanged != null)
                    {
                        HeightChanged(this);
                    }
                }
            }
        }

        public event Action<Banner> HeightChanged;

        public Banner(AdPosition position, bool testAds)
        {
            TestAd = testAds;
            // m_height is already 0 here, so this assignment fires no event.
            Height = 0f;
            Position = position;
            State = AdState.Invalid;
        }

        public virtual void Show()
        {
        }

        public virtual void Hide()
        {
        }

        public virtual void Refresh()
        {
        }

        // This is used as an acknowledgment from the game logic that this banner
        // has been clicked.
        public virtual void OnClicked()
        {
            Clicked = true;
        }

        public virtual void Destroy()
        {
        }
    }
}
