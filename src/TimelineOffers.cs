using System.Collections.Generic;
using MelriLor.FenbeLio;

/// <summary>
/// Counters for the timeline offer: actions done against those required, and today's shows
/// against the daily limit.
/// </summary>
public class TimelineOffers
{
	public int CurrentActions { get; private set; }
	public int RequiredActions { get; private set; }
	public int CurrentShowCount { get; private set; }
	public int MaxDailyShowCount { get; private set; }

	public void Update( IDictionary<string, object> data )
	{
		int value;
		if ( data.TryGetTypedValue( "actions", out value ) )
			CurrentActions = value;
		if ( data.TryGetTypedValue( "required_actions", out value ) )
			RequiredActions = value;
		if ( data.TryGetTypedValue( "shows", out value ) )
			CurrentShowCount = value;
		if ( data.TryGetTypedValue( "max_daily_shows", out value ) )
			MaxDailyShowCount = value;
	}
}
