using MelriLor.Notifications.Platform;

namespace MelriLor.Notifications
{
	/// <summary>
	/// Schedules and cancels the device's local reminders through the platform in use. A reminder
	/// scheduled under an id that is already pending takes its place.
	/// </summary>
	public class LocalNotifications
	{
		private static LocalNotifications s_instance;

		public static LocalNotifications Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new LocalNotifications(new StandaloneLocalNotificationsPlatform());
				}
				return s_instance;
			}
		}

		public ILocalNotificationsPlatform Platform { get; private set; }

		public LocalNotifications(ILocalNotificationsPlatform platform)
		{
			Platform = platform;
		}

		public void ScheduleNotification(LocalNotification notification)
		{
			Platform.CancelNotification(notification.ID);
			Platform.ScheduleNotification(notification);
		}

		public void CancelNotification(int notificationId)
		{
			Platform.CancelNotification(notificationId);
		}

		public void CancelAllNotifications()
		{
			Platform.CancelAllNotifications();
			Platform.SetApplicationIconBadgeNumber(0);
		}
	}
}
