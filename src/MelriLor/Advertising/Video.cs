/*
 * Base rewarded video ad. AwardUser records whether the viewer earned the reward, and
 * RewardUserState maps it to AdReward.Rewarded or AdReward.None. Every assignment to State runs
 * OnStateChanged, which clears the reward for Invalid, Loading, Ready and Showing and raises
 * Finished for Finished.
 */
using System;

namespace MelriLor.Advertising
{
    public class Video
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

        public string PlacementId { get; set; }

        public string Provider { get; protected set; }

        public string Error { get; protected set; }

        public bool TestAd { get; protected set; }

        public bool AwardUser { get; protected set; }

        public AdReward RewardUserState { get { return AwardUser ? AdReward.Rewarded : AdReward.None; } }

        private AdState m_state;
        /// <summary>
        /// A subclass that overrides State without calling this setter loses both the reward reset
        /// and the Finished event.
        /// </summary>
        public virtual AdState State
        {
            get { return m_state; }
            set 
            {
                m_state = value;
                OnStateChanged();
            }
        }

        public event Action<Video> Finished;

        public Video()
        {
            State = AdState.Invalid;
        }

        public virtual bool Show()
        {
            return false;
        }

        public virtual void Skipped(bool didSkip)
        {
            // For example, Skipped(false) sets AwardUser to true, and it stays true through Shown
            // and Finished until State moves to Invalid, Loading, Ready or Showing.
            AwardUser = didSkip == false;
 
        }
        
        public virtual void Destroy()
        {
            // This goes through the setter, so destroying the video also clears AwardUser.
            State = AdState.Invalid;
        }

        private void OnStateChanged()
        {
            switch (State)
            {
                case AdState.Invalid:
                case AdState.Loading:
                case AdState.Ready:
                case AdState.Showing:
                {
                    AwardUser = false;
                    break;
                }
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
