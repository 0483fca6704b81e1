// Stand-in for the device's local notifications (the native ElvoZa bridge; no device here): it keeps
// what is scheduled, by id, and prints "[Notification] ...".
using System.Collections.Generic;
using UnityEngine;

namespace ElvoZa
{
    public static class LocalNotificationBridge
    {
        public static readonly Dictionary<int, NotificationModel> Scheduled = new Dictionary<int, NotificationModel>();

        static LocalNotificationBridge()
        {
            EngineHost.OnReset += Scheduled.Clear;
        }

        public static void RequestNotificationPermissions()
        {
            Debug.Log("[Notification] Request permissions");
        }

        public static void ScheduleNotification(NotificationModel notification)
        {
            Scheduled[notification.Id] = notification;
            Debug.Log("[Notification] Schedule #" + notification.Id + " at " + notification.Date + ": " + notification.Message);
        }

        public static void CancelLocalNotificationById(int id)
        {
            bool removed = Scheduled.Remove(id);
            Debug.Log("[Notification] Cancel #" + id + (removed ? "" : " (none scheduled)"));
        }

        public static void SetApplicationBagesNumber(int number)
        {
            Debug.Log("[Notification] Badge number " + number);
        }
    }
}
