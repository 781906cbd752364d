
/*
 * Rewrites campaign level-end events into one-off milestone events for levels 3, 10, 20 and 40,
 * and marks every other event as not to be sent. A winning Campaign completion of a listed level
 * returns a new event named from the table. This happens only the first time, because a stored
 * flag keyed by the level index blocks repeats.
 */
using MelriLor.Analytics;
using MelriLor.Core.Storage;

using System;
using System.Collections.Generic;


namespace MelriLor.Analytics
{
	// The purpose of this class is to convert evnets feed to AppsFlyer to more global terms we can compare accross games.
	public class MMAppsFlyerProcessor : AppsFlyerAppEventHandler 
	{
		static readonly Dictionary<string, string> c_levelEndsToConsider = new Dictionary<string, string>()
		{
			{ "3", "Level3Completion" },
			{ "10", "Level10Completion" },
			{ "20", "Level20Completion" },
			{ "40", "Level40Completion" }
		};

		public override AnalyticEvent ProcessAppEvent( AnalyticEvent appEvent, out bool shouldSend )
		{
			shouldSend = false;

			if( appEvent.Name == "Level End" )
			{
				IConvertible levelIndexAttribute;
				IConvertible resultAttribute;
				IConvertible modeAttribute;
				string outEventName;

				// The checks short-circuit in order, so a missing attribute stops evaluation
				// before its ToString is called. Level, result and mode are compared as strings,
				// so a LevelIndex of 3 matches "3", but any Result other than "1" does not count.
				if
				(
					appEvent.Attributes.TryGetValue( "LevelIndex", out levelIndexAttribute ) &&
					c_levelEndsToConsider.TryGetValue( levelIndexAttribute.ToString(), out outEventName ) &&
					appEvent.Attributes.TryGetValue( "Result", out resultAttribute ) &&
					resultAttribute.ToString() == "1" &&
					appEvent.Attributes.TryGetValue( "Mode", out modeAttribute ) &&
					modeAttribute.ToString() == "Campaign"
				)
				{
					string key = string.Format( "mm:af:ev:{0}", levelIndexAttribute.ToString() );
					// GetValue defaults to false, so a level that was never recorded counts as a
					// first completion.
					var neverCompletedFirstTime = !KeyValueStorage.GetValue( key, false ).ToBoolean( null );
					if( neverCompletedFirstTime )
					{
						shouldSend = true;
						// The flag is set before the milestone event is returned, so a second win
						// on the same level reads true and is skipped.
						KeyValueStorage.SetValue( key, true );
                        KeyValueStorage.TempForceSave();
                        return new AnalyticEvent( outEventName );
					}
				}
			}

			return appEvent;
		}
	}
}
