using UnityEngine;
using UnityEngine.Events;

public class EscapeBehaviour : MonoBehaviour {
    public UnityEvent onEscape = new UnityEvent();

    // Kept so that OnDisable during a scene teardown never creates a new EscapeMgr.
    EscapeMgr escMgr;

    public void Focus() {
        escMgr = EscapeMgr.Instance;
        escMgr.Push(this);
    }

    void OnDisable() {
        if (escMgr != null) {
            escMgr.Remove(this);
            escMgr = null;
        }
    }
}
