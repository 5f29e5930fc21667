/*
 * At the end of the spurt, either destroys its own GameObject or raises onEndEvent with its
 * instance id, for a pool to take it back.
 */
using UnityEngine;

public class Spurting : MonoBehaviour {
    public bool selfDestroy = false;
    public IntUnityEvent onEndEvent = new IntUnityEvent();
    public SpriteRenderer sprite;
    public Animator ani;

    public void OnSpurtingEnd() {
        if (selfDestroy) {
            Destroy(gameObject);
        } else {
            onEndEvent.Invoke(gameObject.GetInstanceID());
        }
    }
}
