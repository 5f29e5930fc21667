/*
 * Pushes a monster toward a point at a set speed for a set hold time. A new push stops the running
 * one and starts from the monster's current position.
 */
using UnityEngine;
using System.Collections;

public class MonsterCtrl : MonoBehaviour {

    [SerializeField, ReadOnly]
    private float heldEndTime = 0;

    private Coroutine impact;

    public void ImpackToTarget(Vector3 target, float speed, float heldSeconds)
    {
        if (impact != null)
            StopCoroutine(impact);
        // Game time, so the hold also freezes while timeScale is 0.
        heldEndTime = Time.time + heldSeconds;
        impact = StartCoroutine(ImpactBeh(target, speed));
    }

    IEnumerator ImpactBeh(Vector3 target, float speed)
    {
        while (Time.time < heldEndTime)
        {
            // MoveTowards stops at the target without overshooting; deltaTime makes speed a rate
            // in units per second.
            transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
            yield return null;
        }
        impact = null;
    }
}
