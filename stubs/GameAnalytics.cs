// Stand-in for the GameAnalytics SDK, not the real thing: nothing is sent; each event is written to the log.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK {
    public class GA_Progression {
        public enum GAProgressionStatus {
            GAProgressionStatusUndefined, GAProgressionStatusStart, GAProgressionStatusComplete, GAProgressionStatusFail
        }
    }

    public static class GameAnalytics {
        /// <summary>
        /// Unlike the real SDK, which checks event ids and needs initialising before it queues
        /// events, this stub logs any name at once, with no checks and no setup.
        /// </summary>
        public static void NewDesignEvent(string eventName) { Debug.Log("GA design " + eventName); }
        public static void NewDesignEvent(string eventName, float value) {
            Debug.Log("GA design " + eventName + " " + value.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus s, string p1) { Log(s, p1); }
        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus s, string p1, string p2) { Log(s, p1 + ":" + p2); }
        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus s, string p1, int score) { Log(s, p1 + " " + score); }
        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus s, string p1, string p2, int score) { Log(s, p1 + ":" + p2 + " " + score); }
        static void Log(GA_Progression.GAProgressionStatus s, string rest) {
            Debug.Log("GA progression " + s.ToString().Substring(19) + " " + rest);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) {
            Debug.Log("GA business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }
    }
}
