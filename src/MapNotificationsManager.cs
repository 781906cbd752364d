/*
 * Keeps one local notification for the moment the last running map cleanup finishes. A refresh
 * first cancels the old one, so nothing stale is left when no cleanup is pending.
 */
using UnityEngine;
using MM.Online;
using System;
using MelriLor.Notifications;

public class MapNotificationsManager : MelriLor.Core.Singleton<MapNotificationsManager> {

    /// <summary>
    /// A fixed id, so each new schedule replaces the previous cleanup notification.
    /// </summary>
    const int c_cleanupNotificationsKey = 10000;

    public void RefreshCleanupNotifications() {
        if (PlayerState.Instance != null && PlayerState.Instance.Map != null && PlayerState.Instance.Map.City != null) {
            LocalNotifications.Instance.CancelNotification(c_cleanupNotificationsKey);

            MapCity city = PlayerState.Instance.Map.City;

            DateTime? lastCleanupTime = null;
            
            // Finds the latest CleanupTime among nodes still cleaning and not ready. For example,
            // 10:00, 10:30 and 10:15 give 10:30.
            for (int i = 0; i < city.Nodes.Count; ++i) {
                if(city.Nodes[i].Cleaning && city.Nodes[i].CleanupReady == false) {
                    if(lastCleanupTime != null) {
                        if (lastCleanupTime > city.Nodes[i].CleanupTime) {
                            continue;
                        }
                    }

                    lastCleanupTime = city.Nodes[i].CleanupTime;
                }
            }

            if (lastCleanupTime != null) {
                // Converts a server-time deadline to the local clock. If the server says 11:40 now
                // and the cleanup ends at 12:00, the notification fires at local now plus 20
                // minutes.
                TimeSpan offset = lastCleanupTime.Value.Subtract(Services.TimeService.ComputedCurrentServerTime);

                LocalNotification.Builder builder = new LocalNotification.Builder();
                LocalNotification notification = builder
                    .SetID(c_cleanupNotificationsKey)
                    .SetIcon("small_notification_icon")
                    .SetTitle(Localization.Instance.Translate("CLEANUP_NOTIF_TITLE"))
                    .SetMessage(Localization.Instance.Translate("CLEANUP_NOTIF_BODY"))
                    .SetScheduledTime(DateTime.Now + offset)
                    .SetAndroidNotificationIdentifier(0)
                    .SetBadgeNumber(1)
                    .Build();

                LocalNotifications.Instance.ScheduleNotification(notification);
            }
        }
    }
}
