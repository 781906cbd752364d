using System.Collections.Generic;

namespace MelriLor.Notifications.Platform
{
	/// <summary>
	/// The platform where the device has no notification centre: it keeps what is scheduled and
	/// shows nothing.
	/// </summary>
	public class StandaloneLocalNotificationsPlatform : ILocalNotificationsPlatform
	{
		private List<LocalNotification> m_scheduled = new List<LocalNotification>();

		public List<LocalNotification> Scheduled { get { return m_scheduled; } }

		public int BadgeNumber { get; private set; }

		public void SetApplicationIconBadgeNumber(int badgeNumber)
		{
			BadgeNumber = badgeNumber;
		}

		public void CancelNotification(int notificaitonId)
		{
			m_scheduled.RemoveAll(n => n.ID == notificaitonId);
		}

		public void CancelAllNotifications()
		{
			m_scheduled.Clear();
		}

		public void ScheduleNotification(LocalNotification notification)
		{
			m_scheduled.Add(notification);
		}

		public void Dispose()
		{
			m_scheduled.Clear();
		}
	}
}
