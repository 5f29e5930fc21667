/*
 * When the animation ends, raises onEndEvent with this GameObject's instance id.
 */
using UnityEngine;

public class CriticalKillUICtrl : MonoBehaviour {

    public IntUnityEvent onEndEvent = new IntUnityEvent();

    public void OnAnimEnd()
    {
        onEndEvent.Invoke(gameObject.GetInstanceID());
    }
}
