/*
 * Schedules local notifications for cleanups, free gacha plays, monster training and player
 * retention whenever the app is paused or quits, and cancels them all once the app resumes. Each
 * category goes through ScheduleNotification, which turns a server-clock target into a
 * device-clock time with a minimum delay. On resume, the code waits for the online service manager
 * to exist and report Ready, and cancels only when the device is registered for push
 * notifications. Scheduling is skipped entirely until a PlayerState instance exists, since every
 * category reads from it.
 */
using MelriLor;
using MelriLor.Core;
using MelriLor.Notifications;
using MelriLor.FenbeLio;

using System;
using System.Collections;
using UnityEngine;

public class MMNotificationsManager : Singleton<MMNotificationsManager>
{
	//NOTE: These keys should only be constants. They should NOT read from the manifest.
	private const int	c_cleanUpNotificationsKey		= 10000;
	private const int   c_gachaMonsterNotificationsKey  = 10001;
	private const int   c_gachaArtefactNotificationsKey = 10002;
	private const int	c_evoNotificationsKey			= 10003;
	private const int	c_retentionNotificationsKey		= 20000;

	private const string c_cleanUpNotificationIcon		= "small_notification_icon";
	private const string c_evoNotificationIcon			= "small_notification_icon";
	private const string c_gachaSurplusNotificationIcon	= "small_notification_icon";
	private const string c_gachaMonsterNotificationIcon		= "small_notification_icon";
	private const string c_gachaArtefactNotificationIcon	= "small_notification_icon";
	private const string c_retentionNotificationsIcon	= "small_notification_icon";

	private void OnAppPaused( bool paused )
	{
		if( paused )
		{
			ScheduleNotifications();
		}
		else
		{
			StartCoroutine( OnAppUnpaused() );
		}
	}

	private IEnumerator OnAppUnpaused()
	{
		MM.Online.OnlineServiceManager onlineServiceManager = MM.Online.OnlineServiceManager.Instance;

		// Wait for the manager to exist.
		while( onlineServiceManager == null )
		{
			// Polling one frame at a time avoids reading Ready from a manager that has not been
			// created yet.
			yield return null;
			onlineServiceManager = MM.Online.OnlineServiceManager.Instance;
		}
		// Wait until its ready.
		yield return new WaitUntil( () => { return onlineServiceManager.Ready; } );
		// Cancel notifications.
		if( onlineServiceManager.DeviceRegisteredForPushNotifications )
		{
			LocalNotifications.Instance.CancelAllNotifications();
		}
	}

	void OnApplicationQuit()
	{
		ScheduleNotifications();
	}

	private void ScheduleNotifications()
	{
		if( Singleton<PlayerState>.Instance != null )
		{
			ScheduleCleanupNotifications();
			ScheduleGachaNotifications();
			ScheduleMonsterEvoNotifications();
			ScheduleRetentionNotifications();
		}
	}

	public void Awake()
	{
		// Surviving scene loads keeps the pause subscription alive for the whole session; nothing
		// in this class removes the handler.
		DontDestroyOnLoad( gameObject );
		MelriLor.Core.Application.ApplicationPaused += OnAppPaused;
	}

	private void ScheduleNotification( DateTime date, double clampDelay, int id, string icon, string title, string message )
	{
		// The difference is measured against server time but applied to DateTime.Now below, so an
		// offset between the device clock and the server does not shift the notification. Example:
		// a target 2 minutes after server now with clampDelay 3 gives a diff of 2, which is raised
		// to 3, so the notification fires 3 minutes after device now.
		TimeSpan diff = date.Subtract( MM.Online.Services.TimeService.ComputedCurrentServerTime );
		if( diff.TotalMinutes < clampDelay )
		{
			diff = TimeSpan.FromMinutes( clampDelay );
		}
		UnityEngine.Debug.Log( string.Format( "Scheduling Notification: {0} in {1} minutes.", title, (int)diff.TotalMinutes ) );

		LocalNotification.Builder builder = new LocalNotification.Builder();
		// Only the ID, icon and text vary between calls; the Android identifier is always 0 and
		// the badge always 1.
		LocalNotification notification = builder.SetID( id ).SetIcon( icon ).SetTitle( title ).SetMessage( message ).SetScheduledTime( DateTime.Now + diff ).SetAndroidNotificationIdentifier( 0 ).SetBadgeNumber( 1 ).Build();

		LocalNotifications.Instance.ScheduleNotification( notification );
	}

	private void ScheduleCleanupNotifications()
	{
		if( Singleton<PlayerState>.Instance.Map != null )
		{
			// Show immediate if there are existing ready cleanups.
			if( Singleton<PlayerState>.Instance.Map.ReadyCleanups.Count > 0 )
			{
				// Passing the current server time gives a zero difference, which the 3-minute
				// clamp turns into a notification 3 minutes after pausing.
				ScheduleNotification
				(
					MM.Online.Services.TimeService.ComputedCurrentServerTime,
					3.0d,
					c_cleanUpNotificationsKey,
					c_cleanUpNotificationIcon,
					Singleton<Localization>.Instance.Translate( "CLEANUP_NOTIF_TITLE" ),
					Singleton<Localization>.Instance.Translate( "CLEANUP_NOTIF_BODY" )
				);
			}
			else
			{
				long futureTimestamp = Singleton<PlayerState>.Instance.Map.SoonestCleanup;
				// A SoonestCleanup of zero or less schedules nothing; a positive value is an epoch
				// timestamp converted to UTC before scheduling.
				if( futureTimestamp > 0 )
				{
					DateTime dateTime = Helpers.EpochTimeToUTCTime( futureTimestamp );
					ScheduleNotification
					(
						dateTime,
						3.0d,
						c_cleanUpNotificationsKey,
						c_cleanUpNotificationIcon,
						Singleton<Localization>.Instance.Translate( "CLEANUP_NOTIF_TITLE" ),
						Singleton<Localization>.Instance.Translate( "CLEANUP_NOTIF_BODY" )
					);
				}
			}
		}
	}

	void ScheduleMonsterEvoNotifications()
	{
		string evolutionTitle = Singleton<Localization>.Instance.Translate( "EVO_NOTIF_TITLE" );

		foreach( var monster in Singleton<PlayerState>.Instance.Monsters )
		{
			// Only monsters that are currently training get a notification, each at its own
			// TrainingFinishTime but all sharing the same ID.
			if( !MonsterEvolution.IsTraining( monster ) )
				continue;

			// The body parameter is one above the monster's current tier, e.g. tier 2 is shown as
			// 3.
			ScheduleNotification
			(
				monster.TrainingFinishTime,
				5.0d,
				c_evoNotificationsKey,
				c_evoNotificationIcon,
				evolutionTitle,
				Singleton<Localization>.Instance.TranslateWithParameter
				(
					"EVO_NOTIF_BODY",
					monster.LocalizedName,
					( monster.Evo.Tier + 1 )
				)
			);
		}
	}

	void ScheduleGachaNotifications()
	{
		PlayerStateGacha gachaState = Singleton<PlayerState>.Instance.Gacha;

		// Nothing is scheduled while the portal is disabled; otherwise each gacha kind is
		// scheduled only if its collection is non-empty, using its own next free-play time and ID.
		if( NUF.PortalEnabled() )
		{
			if( gachaState.Monsters.Count > 0 )
			{
				ScheduleNotification
				(
					gachaState.NextMonsterFreePlay,
					4.0d,
					c_gachaMonsterNotificationsKey,
					c_gachaMonsterNotificationIcon,
					Singleton<Localization>.Instance.Translate( "GACHA_MONSTER_NOTIF_TITLE" ),
					Singleton<Localization>.Instance.Translate( "GACHA_MONSTER_NOTIF_BODY" )
				);
			}
			if( gachaState.Artefacts.Count > 0 )
			{
				ScheduleNotification
				(
					gachaState.NextArtefactFreePlay,
					4.0d,
					c_gachaArtefactNotificationsKey,
					c_gachaArtefactNotificationIcon,
					Singleton<Localization>.Instance.Translate( "GACHA_ARTEFACT_NOTIF_TITLE" ),
					Singleton<Localization>.Instance.Translate( "GACHA_ARTEFACT_NOTIF_BODY" )
				);
			}
		}
	}

	void ScheduleRetentionNotifications()
	{
		DateTime now = MM.Online.Services.TimeService.ComputedCurrentServerTime;
		int notifKey = c_retentionNotificationsKey;
		// Postfix increments pass 20000 for the 3-day notification and 20001 for the 7-day one.
		ScheduleRententionNotification( now, notifKey++, 3.0 );
		ScheduleRententionNotification( now, notifKey++, 7.0 );
	}

	private void ScheduleRententionNotification( DateTime now, int notifKey, double days )
	{
		// Keys are built from the day count, so 3.0 formats as "3" and looks up 3_DAY_NOTIF_TITLE
		// and 3_DAY_NOTIF_BODY; a clamp of 0 is enough because the target is always days ahead.
		DateTime delayedTime = now.AddDays( days );

		ScheduleNotification
		(
			delayedTime,
			0.0d,
			notifKey,
			c_retentionNotificationsIcon,
			Singleton<Localization>.Instance.Translate( string.Format( "{0}_DAY_NOTIF_TITLE", days ) ),
			Singleton<Localization>.Instance.Translate( string.Format( "{0}_DAY_NOTIF_BODY", days ) )
		);
	}
}
