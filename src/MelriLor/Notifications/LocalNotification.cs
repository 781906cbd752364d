/*
 * Holds the content and timing of one device reminder. The properties can only be set through the
 * nested Builder, whose setters each return the builder so calls can be chained.
 */
using System;

namespace MelriLor.Notifications
{
	/// <summary>
	/// A reminder for the device to show at a set time; built with LocalNotification.Builder.
	/// </summary>
	public class LocalNotification
	{
		public int ID { get; private set; }
		public string Icon { get; private set; }
		public string Title { get; private set; }
		public string Message { get; private set; }
		public DateTime ScheduledTime { get; private set; }
		public int AndroidNotificationIdentifier { get; private set; }
		public int BadgeNumber { get; private set; }

		public class Builder
		{
			/// <summary>
			/// Build returns this same instance, so setters called after Build change the
			/// notification already returned, and each notification needs a fresh Builder.
			/// </summary>
			private LocalNotification m_notification = new LocalNotification();

			public Builder SetID(int id)
			{
				m_notification.ID = id;
				return this;
			}

			public Builder SetIcon(string icon)
			{
				m_notification.Icon = icon;
				return this;
			}

			public Builder SetTitle(string title)
			{
				m_notification.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				m_notification.Message = message;
				return this;
			}

			public Builder SetScheduledTime(DateTime scheduledTime)
			{
				m_notification.ScheduledTime = scheduledTime;
				return this;
			}

			public Builder SetAndroidNotificationIdentifier(int identifier)
			{
				m_notification.AndroidNotificationIdentifier = identifier;
				return this;
			}

			public Builder SetBadgeNumber(int badgeNumber)
			{
				m_notification.BadgeNumber = badgeNumber;
				return this;
			}

			/// <summary>
			/// Fields never set keep their defaults, for example ID 0 and BadgeNumber 0.
			/// </summary>
			public LocalNotification Build()
			{
				return m_notification;
			}
		}
	}
}
