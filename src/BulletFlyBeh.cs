/*
 * When the flight ends, raises onBehEnd with this GameObject's instance id, the key AutoMonoPool
 * uses.
 */
using UnityEngine;

public class BulletFlyBeh : MonoBehaviour {
    public IntUnityEvent onBehEnd = new IntUnityEvent();

    public void OnFlyEnd() {
        onBehEnd.Invoke(gameObject.GetInstanceID());
    }
}
