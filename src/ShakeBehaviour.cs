/*
 * Jitters this object's local position around where it stood, for a given time and range, and then
 * puts it back. Zero or negative arguments fall back to the serialized defaults.
 */
using UnityEngine;
using System.Collections;

public class ShakeBehaviour : MonoBehaviour {
    [SerializeField]
    float defaultSeconds = 0.3f;
    [SerializeField]
    float defaultRange = 0.1f;

    Vector3 origin;
    Coroutine shaking;

    public void Shake(float seconds, float range) {
        // A coroutine cannot start on an inactive object, so the call is ignored.
        if (!gameObject.activeInHierarchy) {
            return;
        }
        if (seconds <= 0) {
            seconds = defaultSeconds;
        }
        if (range <= 0) {
            range = defaultRange;
        }
        // A shake during a shake keeps the first origin, not a shaken position.
        if (shaking != null) {
            StopCoroutine(shaking);
        } else {
            origin = transform.localPosition;
        }
        // The end time counts from now, so a shake during a shake restarts the full duration.
        shaking = StartCoroutine(ShakeBeh(Time.time + seconds, range));
    }

    /// <summary>
    /// Deactivation stops the coroutine before it can restore the position, so the position is
    /// restored here.
    /// </summary>
    void OnDisable() {
        if (shaking != null) {
            shaking = null;
            transform.localPosition = origin;
        }
    }

    IEnumerator ShakeBeh(float endTime, float range) {
        while (Time.time < endTime) {
            // Offsets only x and y, each within plus or minus range, in local space.
            transform.localPosition = origin + new Vector3(Random.Range(-range, range), Random.Range(-range, range), 0);
            yield return null;
        }
        transform.localPosition = origin;
        shaking = null;
    }
}
