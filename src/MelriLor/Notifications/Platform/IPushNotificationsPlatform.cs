/*
 * Registers or unregisters the device for push notifications and reports whether they are enabled.
 */
using System;

namespace MelriLor.Notifications.Platform
{
	public interface IPushNotificationsPlatform : IDisposable
	{
		void RegisterDevice();
		void UnregisterDevice();
		bool Enabled();
	}
}
