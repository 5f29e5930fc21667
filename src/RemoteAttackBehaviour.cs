/*
 * When the attack ends, raises onBehEnd with this GameObject's instance id.
 */
using UnityEngine;

public class RemoteAttackBehaviour : MonoBehaviour {
    public IntUnityEvent onBehEnd = new IntUnityEvent();

    public void OnAttackEnd() {
        onBehEnd.Invoke(gameObject.GetInstanceID());
    }
}
