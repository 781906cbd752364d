namespace MelriLor.Advertising
{
	public class IronSourceVideo : Video
	{
		public override AdState State
		{
			get
			{
				// A Shown video that already has a reward result is reported as Finished.
				if ( base.State == AdState.Shown )
				{
					// Rewards won't always be made unless they reach completion - appears to be random with ironsource
					if ( RewardUserState != AdReward.None )
					{
						return AdState.Finished;
					}
				}
				return base.State;
			}

			set
			{
				base.State = value;
			}
		}

		public override bool Show()
		{
			if ( State == AdState.Ready )
			{
				// Set before the SDK call so callbacks fired during it find this video as Showing.
				State = AdState.Showing;
				IronSource.Agent.showRewardedVideo( PlacementId );
				return true;
			}
			return false;
		}

	}
}
