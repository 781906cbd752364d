/*
 * Platform contract for scheduling local notifications, cancelling them one at a time by id or all
 * at once, and setting the app icon badge.
 */
using System;

namespace MelriLor.Notifications.Platform
{
	public interface ILocalNotificationsPlatform : IDisposable
	{
		void SetApplicationIconBadgeNumber(int badgeNumber);
		void CancelNotification(int notificaitonId);
		void CancelAllNotifications();

		void ScheduleNotification(LocalNotification notification);
	}
}
