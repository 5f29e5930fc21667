/*
 * Routes the Escape key to the EscapeBehaviour added most recently that is still listed.
 * Behaviours push themselves and remove themselves; Remove works at any position. IgnoreEscape is
 * a coroutine the caller must start, and it mutes the key for a while.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Brivavan;

public class EscapeMgr : MonoSingleton<EscapeMgr> {
    List<EscapeBehaviour> stack = new List<EscapeBehaviour>();
    [SerializeField, ReadOnly]
    bool acceptEscape = true;

    public int StackCount {
        get { return stack.Count; }
    }

    public bool AcceptEscape {
        get { return acceptEscape; }
        set { acceptEscape = value; }
    }

    public void Push(EscapeBehaviour beh) {
        // Pushing a listed behaviour again does not move it to the top.
        if (!stack.Contains(beh)) {
            stack.Add(beh);
        }
    }

    public void Remove(EscapeBehaviour beh) {
        stack.Remove(beh);
    }

    public IEnumerator IgnoreEscape(float seconds) {
        acceptEscape = false;
        // Escape stays ignored for this wait, measured by CoroutineUtil.WaitForRealSeconds.
        yield return CoroutineUtil.WaitForRealSeconds(seconds);
        acceptEscape = true;
    }

    void Update() {
        if (acceptEscape && Input.GetKeyDown(KeyCode.Escape) && StackCount > 0) {
            // Only the top entry hears the key, once per press.
            stack[stack.Count - 1].onEscape.Invoke();
        }
    }
}
