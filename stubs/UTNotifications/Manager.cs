// Stand-in for UTNotifications: keeps the list of scheduled local notifications (public, for tests),
// prints one line per schedule; cancel removes. A fresh Manager after UnityEngine.Player.OnReset.
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class ScheduledNotification
    {
        public int id;
        public string title, text;
        public int triggerInSeconds;
        public float scheduledAt;   // Time.realtimeSinceStartup when scheduled
    }

    public class Manager
    {
        static Manager instance;
        public static Manager Instance => instance ?? (instance = new Manager());

        static Manager() { Player.OnReset += () => instance = null; }

        public delegate void OnSendRegistrationIdHandler(string providerName, string registrationId);
        /// <summary>
        /// Nothing raises this event in this stub.
        /// </summary>
        public event OnSendRegistrationIdHandler OnSendRegistrationId;

        public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();
        public bool Initialized { get; private set; }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Initialized = true;
            return true;
        }

        /// <summary>
        /// userData, notificationProfile and badgeNumber are ignored and nothing is ever shown;
        /// entries stay listed until cancelled.
        /// </summary>
        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            CancelNotification(id);
            Scheduled.Add(new ScheduledNotification { id = id, title = title, text = text, triggerInSeconds = triggerInSeconds, scheduledAt = Time.realtimeSinceStartup });
            Debug.Log("Notification scheduled in " + triggerInSeconds + " s: " + title + " - " + text);
        }

        public void CancelNotification(int id) => Scheduled.RemoveAll(n => n.id == id);

        public void CancelAllNotifications() => Scheduled.Clear();
    }
}
