/*
 * Defines a UnityEvent carrying one int, serializable so listeners can be wired in the Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class IntUnityEvent : UnityEvent<int> {
}
