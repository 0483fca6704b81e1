/*
 * Carries one local notification's id, fire date, message, title, badge count, sound settings and
 * extra data. The constructor takes a new id from a counter kept in PlayerPrefs and sets the title
 * to Application.productName.
 */
using System;
using UnityEngine;

namespace ElvoZa
{
    public class NotificationModel
    {
        int _Id;
        string _Title = string.Empty;
        string _Message = string.Empty;
        string _Data = string.Empty;
        string _SoundName = string.Empty;
        bool _UseSound = true;
        int _Badges;
        DateTime _Date;
        const string NOTIFICATION_AUTO_GENEGRATED_ID_KEY = "NOTIFICATION_AUTO_GENEGRATED_ID_KEY";

        public NotificationModel(DateTime time, string message, int badgeNumber = 1, bool useSound = true)
        {
            _Id = NextId();
            _Date = time;
            _Message = message;
            _UseSound = useSound;
            _Badges = badgeNumber;
            _Title = Application.productName;
        }

        public int Id { get { return _Id; } }
        public DateTime Date { get { return _Date; } }
        /// <summary>
        /// Seconds from now until Date, rounded by Convert.ToInt32, recomputed on each read and
        /// negative once Date has passed.
        /// </summary>
        public int Time { get { return Convert.ToInt32((Date - DateTime.Now).TotalSeconds); } }
        public string Message { get { return _Message; } }
        public string Title { get { return _Title; } }
        public bool UseSound
        {
            get { return _UseSound; }
            set { _UseSound = value; }
        }

        public int Badges
        {
            get { return _Badges; }
            set { _Badges = value; }
        }

        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public string SoundName
        {
            get { return _SoundName; }
            set { _SoundName = value; }
        }

        /// <summary>
        /// Starts at 1 when no counter exists, otherwise returns the stored value plus one and
        /// writes it back, so ids rise 1, 2, 3 across every constructed model.
        /// </summary>
        private int NextId()
        {
            int id = 1;
            if (PlayerPrefs.HasKey(NOTIFICATION_AUTO_GENEGRATED_ID_KEY))
            {
                id = PlayerPrefs.GetInt(NOTIFICATION_AUTO_GENEGRATED_ID_KEY);
                id = id + 1;
            }
            PlayerPrefs.SetInt(NOTIFICATION_AUTO_GENEGRATED_ID_KEY, id);

            return id;
        }
    }
}
