/*
 * Lazily creates one in-memory instance of T on first use of Instance; it is not loaded from an
 * asset.
 */
using UnityEngine;

public class ScriptableSingleton<T> : ScriptableObject where T : ScriptableObject {
    static T instance;

    public static T Instance {
        get {
            if (instance == null) {
                instance = CreateInstance<T>();
            }
            return instance;
        }
    }
}
