/*
 * Bundles a list of reward definitions with the source that granted them, built from either a
 * single reward or an existing list.
 */
using System.Collections.Generic;

public class RewardContext
{
	public List<Definitions.RewardDefinition> Rewards { get; set; }

	public TrackingCurrencyGainedSource Source { get; set; }

	public RewardContext(Definitions.RewardDefinition definition, TrackingCurrencyGainedSource source)
	{
		// A single reward is wrapped in a new one-item list.
		Rewards = new List<Definitions.RewardDefinition>
		{
			definition
		};
		Source = source;
	}

	public RewardContext(List<Definitions.RewardDefinition> rewards, TrackingCurrencyGainedSource source)
	{
		// The caller's list is stored as the same list instance, so later changes to it show
		// through this context.
		Rewards = rewards;
		Source = source;
	}
}
