/*
 * Passes an animation-end call, with its clip name, to onAnimEnd listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimEvent : MonoBehaviour {
    public UnityEvent<string> onAnimEnd = new UnityEvent<string>();

    public void OnAnimEnd(string anim) {
        onAnimEnd.Invoke(anim);
    }
}
