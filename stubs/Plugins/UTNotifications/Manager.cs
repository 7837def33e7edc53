// Stand-in for the UTNotifications plug-in (local and push notifications): scheduled notifications are kept in a list and printed; cancelled ones are removed; there is no push service and nothing is ever received or clicked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager
    {
        private class ScheduledNotification
        {
            public int id;
            public DateTime triggerDateTime;
            public string title;
            public string text;
        }

        private static Manager instance;

        private readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        private bool notificationsEnabled = true;

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                    instance = new Manager();
                return instance;
            }
        }

        public event Action<ReceivedNotification> OnNotificationClicked;
        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        public bool Initialize(bool willHandleReceivedNotifications, int startId, bool incrementalId)
        {
            return true;
        }

        public bool NotificationsEnabled()
        {
            return notificationsEnabled;
        }

        public void SetNotificationsEnabled(bool enabled)
        {
            notificationsEnabled = enabled;
        }

        /// <summary>
        /// Whether push notifications are on after the call: never, as there is no push service.
        /// </summary>
        public bool SetPushNotificationsEnabled(bool enable)
        {
            return false;
        }

        public void SetBadge(int badgeNumber)
        {
        }

        /// <summary>
        /// A notification scheduled again under the same id replaces the earlier one.
        /// </summary>
        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id)
        {
            CancelNotification(id);
            scheduled.Add(new ScheduledNotification { id = id, triggerDateTime = triggerDateTime, title = title, text = text });
            Debug.Log(string.Format("Notification {0} scheduled for {1:yyyy-MM-dd HH:mm:ss}: {2} - {3}", id, triggerDateTime, title, text));
        }

        public void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.id == id);
        }
    }

    public class ReceivedNotification
    {
    }
}
