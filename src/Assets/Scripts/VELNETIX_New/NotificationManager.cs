/*
 * Defines a JSON-serialisable notification payload (IntentData) and a singleton that checks for
 * intent data when the app starts and whenever it regains focus or is unpaused. IntentData pairs a
 * NotificationTopic with a fresh GUID string, and round-trips through Newtonsoft.Json with ToJson
 * and FromJson. Awake, OnApplicationFocus and OnApplicationPause all go through CheckIntentData.
 * In CheckIntentData, a topic other than None is logged as handled only when its hash differs from
 * lastIntentHashCode, which then takes that hash.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class NotificationManager : Singleton<NotificationManager>
    {
        public class IntentData
        {
            [JsonProperty]
            public NotificationTopic NotificationTopic { get; private set; }

            /// <summary>
            /// The constructor that FromJson goes through is the only one, and it draws a new GUID,
            /// so this attribute is what lets Newtonsoft.Json write the stored hash back through
            /// the private setter afterwards.
            /// </summary>
            [JsonProperty]
            public string HashCode { get; private set; }

            //-------------------------------
            public IntentData(NotificationTopic notificationTopic)
            {
                NotificationTopic = notificationTopic;
                // A new GUID per created intent gives each one a distinct hash that can be
                // compared against lastIntentHashCode.
                HashCode = System.Guid.NewGuid().ToString();
            }

            public string ToJson()
            {
                return JsonConvert.SerializeObject(this);
            }

            //-------------------------------
            public static IntentData FromJson(string jsonData)
            {
                IntentData intentData = null;
                // Null or empty input and any parse exception all yield null; the exception is
                // logged and swallowed rather than rethrown.
                try
                {
                    if (!string.IsNullOrEmpty(jsonData))
                    {
                        intentData = JsonConvert.DeserializeObject<IntentData>(jsonData);
                    }
                }
                catch (Exception e)
                {
                    FF7Debug.LogException(e);
                }
                return intentData;
            }
        }

        /// <summary>
        /// Starts null, so the first intent with any hash counts as new; string.Equals handles the
        /// null without throwing.
        /// </summary>
        public string lastIntentHashCode;

        //-------------------------------

        private static string AndroidChannelId = "TormeTiaNotificationChannel";

        /// <summary>
        /// Written by both the focus and the pause callbacks, so it holds whichever of the two
        /// events fired last.
        /// </summary>
        private bool focused = true;

        //-------------------------------

        public enum NotificationTopic
        {
            None,
            UserInactivity,
            RaceResults,
        }

        //-------------------------------
        protected override void Awake()
        {
            base.Awake();
            CheckIntentData("OnStart");
        }

        //-------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void OnApplicationFocus(bool focus)
        {
            focused = focus;
            if (focused)
            {
                CheckIntentData("OnResume");
            }
        }

        private void OnApplicationPause(bool paused)
        {
            // Unpausing is treated like gaining focus; when both events fire on one resume, the
            // hash comparison in CheckIntentData is what separates a repeat from a new intent.
            focused = !paused;
            if (focused)
            {
                CheckIntentData("OnResume");
            }
        }

        //-------------------------------
        private void CheckIntentData(string TriggeringEvent)
        {
            IntentData intentData = null;
            if(null != intentData)
            {
                // Intents with the None topic are skipped without touching lastIntentHashCode.
                if (intentData.NotificationTopic != NotificationTopic.None)
                {
                    if (!string.Equals(intentData.HashCode, lastIntentHashCode))
                    {
                        lastIntentHashCode = intentData.HashCode;
                        FF7Debug.Log(string.Format("Notifications: Handling intent data {0}. Hash: {1}", intentData.NotificationTopic, intentData.HashCode));
                    }
                    else
                    {
                        FF7Debug.Log("Notifications: Last intent already handled");
                    }
                }
            }
        }

        //-------------------------------
        public static void SendNotification(string title, string text, DateTime time, NotificationTopic topic = NotificationTopic.None, int explicitId = -1)
        {
        }
    }
}
