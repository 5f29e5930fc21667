/*
 * Provides thin wrappers over Unity logging: W writes a warning and L a plain message.
 */
using UnityEngine;

public static class Log {
    public static void W(object message) {
        Debug.LogWarning(message);
    }

    public static void L(object message) {
        Debug.Log(message);
    }
}
