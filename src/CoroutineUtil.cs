using System.Collections;
using UnityEngine;

namespace Brivavan {
    public static class CoroutineUtil {
        /// <summary>
        /// Waits in real time, so it also runs out while Time.timeScale is 0.
        /// </summary>
        public static IEnumerator WaitForRealSeconds(float seconds) {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end) {
                yield return null;
            }
        }
    }
}
