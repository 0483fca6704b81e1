/*
 * Schedules and cancels local notifications through LocalNotificationBridge, using times and
 * messages set in the inspector. On start it asks for permission and cancels any stored daily
 * notification. Going to the background schedules the daily notification, and returning cancels it
 * and clears the badge. Only the daily notification's id is saved in PlayerPrefs, so the free-gift
 * and daily-gift notifications are not cancelled here.
 */
using System;
using UnityEngine;

namespace ElvoZa
{
    public class LocalNotificationManager : Singleton<LocalNotificationManager>
    {
        #region DAILY NOTIFICATION

        private const string DAILY_NOTIFICATION_ID_KEY = "DAILY_NOTIFICATION_ID_KEY";

        [Header("Daily notification configs")]
        public string DAILY_NOTIFICATION_MESSAGE;
        /// <summary>
        /// Days added after the time of day is set; 0 means today.
        /// </summary>
        public int DAILY_NOTIFICATION_FIRE_AT_DAYS;
        public int DAILY_NOTIFICATION_FIRE_AT_HOURS;
        public int DAILY_NOTIFICATION_FIRE_AT_MINUTES;

        [Header("Daily gift notification configs")]
        public string DAILY_GIFT_NOTIFICATION_MESSAGE;
        public int DAILY_GIFT_NOTIFICATION_FIRE_AT_HOURS;
        public int DAILY_GIFT_NOTIFICATION_FIRE_AT_MINUTES;


        void Awake()
        {
            LocalNotificationBridge.RequestNotificationPermissions();
            CancelNotification_Daily();
        }

        void OnApplicationPause(bool isPause)
        {
            if (isPause)
            {
                ScheduleNotification_Daily();
            }
            else
            {
                CancelNotification_Daily();
            }
        }

        #endregion

        void CancelNotification_Daily()
        {
            // GetInt returns 0 when no id was saved, so the first run cancels id 0.
            int notificationId = PlayerPrefs.GetInt(DAILY_NOTIFICATION_ID_KEY);
            LocalNotificationBridge.CancelLocalNotificationById(notificationId);
            LocalNotificationBridge.SetApplicationBagesNumber(0);
        }

        public void ScheduleNotification_Daily()
        {
            // Example: at 15:00 on the 10th, with hours 9, minutes 0 and days 1, this fires at
            // 09:00 on the 11th. The DateTime constructor throws if hours or minutes fall outside
            // a day.
            DateTime fireDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DAILY_NOTIFICATION_FIRE_AT_HOURS, DAILY_NOTIFICATION_FIRE_AT_MINUTES, 0);
            fireDate = fireDate.AddDays(DAILY_NOTIFICATION_FIRE_AT_DAYS);
            NotificationModel notification = new NotificationModel(fireDate, DAILY_NOTIFICATION_MESSAGE);
            LocalNotificationBridge.ScheduleNotification(notification);
            // Saved so the next resume or Awake cancels this exact notification.
            PlayerPrefs.SetInt(DAILY_NOTIFICATION_ID_KEY, notification.Id);//save Id to prefs
            PlayerPrefs.Save();
            Debug.Log("Fire daily notification at: " + fireDate.ToString());
        }

        public void ScheduleNotification_FreeGift()
        {
            // Fires 24 hours from now with fixed message text, and its id is not saved.
            var fireDate = DateTime.Now.AddSeconds(86400);//after 1 day.
            NotificationModel notification = new NotificationModel(fireDate, "Message");
            LocalNotificationBridge.ScheduleNotification(notification);
            Debug.Log("Fire gift notification at: " + fireDate.ToString());
        }

        public void ScheduleNotification_DailyGift()
        {
            DateTime fireDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DAILY_GIFT_NOTIFICATION_FIRE_AT_HOURS, DAILY_GIFT_NOTIFICATION_FIRE_AT_MINUTES, 0);
            // Always fires on the next day at the configured time, whatever the current hour.
            fireDate = fireDate.AddDays(1);
            NotificationModel notification = new NotificationModel(fireDate, DAILY_GIFT_NOTIFICATION_MESSAGE);
            LocalNotificationBridge.ScheduleNotification(notification);
            Debug.Log("Fire daily gift notification at: " + fireDate.ToString());
        }
    }
}
