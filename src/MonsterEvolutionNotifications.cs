/*
 * Schedules and cancels a local notification for a monster's training finish time. The
 * notification id is the monster's Identifier, so a cancel for the same definition targets the
 * notification scheduled for it.
 */
using UnityEngine;
using System;
using Definitions;
using MelriLor.Core;
using MM.Online;
using MelriLor.Notifications;

public class MonsterEvolutionNotifications : SceneSingleton<MonsterEvolutionNotifications> {

    public string CompletedTrainingTitle;
    public string CompletedTrainingMessage;
    public double BufferTimeInMinutes;
    public string NotificationIcon = "small_notification_icon";

    public void RegisterTrainingNotifications(MonsterDefinition definition) {
        // The time left is measured on the server clock and added to local DateTime.Now, so a
        // skewed device clock does not shift the delay.
        TimeSpan offset = definition.TrainingFinishTime.Subtract(Services.TimeService.ComputedCurrentServerTime);
        
        LocalNotification.Builder builder = new LocalNotification.Builder();
        LocalNotification notification = builder
            .SetID(definition.Identifier)
            .SetIcon(NotificationIcon)
            .SetTitle(Localization.Instance.Translate(CompletedTrainingTitle))
            .SetMessage(Localization.Instance.Translate(CompletedTrainingMessage))
            .SetScheduledTime(System.DateTime.Now + offset)
            .SetAndroidNotificationIdentifier(0)
            .Build();

        LocalNotifications.Instance.ScheduleNotification(notification);
    }

    public void CancelTrainingNotification(MonsterDefinition definition) {
        LocalNotifications.Instance.CancelNotification(definition.Identifier);
    }


}
