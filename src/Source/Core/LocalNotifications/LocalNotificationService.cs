using System;
using System.Collections.Generic;

namespace Source.Core.LocalNotifications {

    /// <summary>
    /// Schedules the notifications the device shows the player while the game is closed
    /// (one a type: scheduling a type again replaces its notification).
    /// This build runs on no device with a notification center, so they are only kept until cancelled.
    /// </summary>
    public sealed class LocalNotificationService {

        private struct ScheduledNotification {
            public string Title;
            public string Description;
            public DateTime FireTime;
        }

        /// <summary>
        /// Keyed by type, so each type holds at most one notification.
        /// </summary>
        private readonly Dictionary<LocalNotificationType, ScheduledNotification> _scheduled =
            new Dictionary<LocalNotificationType, ScheduledNotification>();

        public void ScheduleNotification(LocalNotificationType type, string title, string description, int secondsFromNow) {
            _scheduled[type] = new ScheduledNotification {
                Title = title,
                Description = description,
                FireTime = DateTime.UtcNow.AddSeconds(secondsFromNow),
            };
        }

        public void CancelNotification(LocalNotificationType type) {
            // Cancelling a type with nothing scheduled does nothing.
            _scheduled.Remove(type);
        }
    }
}
