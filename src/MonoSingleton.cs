using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    static T instance;

    /// <summary>
    /// The cached live instance, else one found among active objects, else a new GameObject named
    /// after T. The cache is checked with Unity's null, so a destroyed instance is replaced.
    /// </summary>
    public static T Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<T>();
                if (instance == null) {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    public virtual bool Initial() {
        return true;
    }
}
