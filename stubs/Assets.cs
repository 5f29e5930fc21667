// Stand-in for the Unity engine (not Unity's code): assets, Resources, PlayerPrefs, JsonUtility and built-in components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public class Sprite : Object { }
public class Font : Object { }
public class RuntimeAnimatorController : Object { }
public class AudioClip : Object { }

public class TextAsset : Object {
    [SerializeField] string content;
    public TextAsset() : this("") { }
    public TextAsset(string text) => content = text;
    public string text => content;
    public override string ToString() => content;
}

public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject {
        var s = (T)Activator.CreateInstance(typeof(T), true);
        Engine.Call(s, "Awake");
        Engine.Call(s, "OnEnable");
        return s;
    }
}

public class SpriteRenderer : Component {
    public Sprite sprite;
    public int sortingOrder;
}

public class Animator : Behaviour {
    readonly Dictionary<string, int> ints = new();
    readonly Dictionary<string, bool> bools = new();
    readonly Dictionary<string, (float length, Engine.Pending call)> clipEvents = new();

    // A clip's animation event, as a scene declares it: the trigger plays the clip, and at its end
    // (scaled time) the method is called on the receiver. A new trigger starts the clip over.
    public void AddEvent(string trigger, float clipLength, MonoBehaviour receiver, string method) =>
        clipEvents[trigger] = (clipLength, new Engine.Pending { owner = receiver, method = method });
    public void SetTrigger(string name) {
        bools[name] = true;
        if (!clipEvents.TryGetValue(name, out var e)) return;
        Engine.invokes.Remove(e.call);
        e.call.at = Time.now + e.length;
        Engine.invokes.Add(e.call);
    }
    public void SetInteger(string name, int value) => ints[name] = value;
    /// <summary>
    /// Any parameter name is accepted here, and unknown ones read as 0 or false; Unity only knows
    /// the parameters its controller defines.
    /// </summary>
    public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
    public void SetBool(string name, bool value) => bools[name] = value;
    public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
}

public class Collider2D : Behaviour { public float radius = 0.5f; }

public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop, mute;
    public float volume = 1;
    bool paused;
    public bool isPlaying { get; private set; }
    public void Play() { isPlaying = clip != null && enabled && go.activeInHierarchy; paused = false; }
    public void Stop() { isPlaying = paused = false; }
    public void Pause() { paused = isPlaying; isPlaying = false; }
    public void UnPause() { isPlaying |= paused; paused = false; }
}

public static class Physics2D {
    /// <summary>
    /// Every collider counts as a circle of its radius around its transform position; Unity tests
    /// each collider's real shape and offset.
    /// </summary>
    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
        Engine.Live<Collider2D>().FindAll(c => c.enabled && c.go.Live && c.go.activeInHierarchy && (layerMask & (1 << c.go.layer)) != 0
            && Vector2.Distance(point, c.transform.position) <= radius + c.radius).ToArray();
}

public static class Resources {
    internal static readonly Dictionary<string, Object> cache = new();

    public static Object Load(string path) => Load(path, null);
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    static Object Load(string path, Type want) {
        string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
        string file = null;
        if (Directory.Exists(dir))
            foreach (string f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) { file = f; break; }
        if (file == null) return null;
        Object asset = Asset(file, null);
        if (want == null || want.IsInstanceOfType(asset)) return asset;
        if (asset is GameObject g && typeof(Component).IsAssignableFrom(want)) return g.comps.Find(want.IsInstanceOfType);
        // When the found asset is not of the asked type, this stub makes a blank asset of that
        // type (null for components, GameObject or abstract types), while Unity returns null.
        return Asset(file, want);
    }

    // With no type asked, the file's extension picks the asset; else a blank asset of that type.
    static Object Asset(string file, Type type) {
        string key = file + "|" + type;
        if (cache.TryGetValue(key, out Object hit) && hit) return hit;
        string name = Path.GetFileNameWithoutExtension(file);
        Object asset = type != null ? (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)
                ? null : (Object)Activator.CreateInstance(type, true))
            : Path.GetExtension(file).ToLowerInvariant() switch {
                ".csv" or ".json" or ".txt" => new TextAsset(File.ReadAllText(file)),
                ".prefab" => Prefab(file, name),
                ".controller" => new RuntimeAnimatorController(),
                ".wav" => new AudioClip(),
                _ => new Object()
            };
        if (asset is null) return null;
        asset.name = name;
        cache[key] = asset;
        return asset;
    }

    static GameObject Prefab(string file, string name) {
        var g = new GameObject(name) { template = true };
        foreach (string line in File.ReadAllLines(file))
            if (line.Trim().Length > 0) {
                Type t = FindType(line.Trim());
                if (t == null) Debug.LogWarning("Prefab " + name + ": no component type " + line);
                else g.AddComponent(t);
            }
        return g;
    }

    static Type FindType(string name) {
        foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
            Type[] all;
            try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types; }
            foreach (Type t in all)
                if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
        }
        return null;
    }

    public static Object[] FindObjectsOfTypeAll(Type type) => Engine.Live<Object>().FindAll(type.IsInstanceOfType).ToArray();
}

public static class PlayerPrefs {
    class Store {
        public Dictionary<string, int> ints = new();
        public Dictionary<string, string> strings = new();
    }
    static Store data;
    static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
    /// <summary>
    /// Prefs live in a JSON file under persistentDataPath and are read on first use. Nothing is
    /// written until Save, while Unity also writes them when the application quits.
    /// </summary>
    static Store D => data ??= File.Exists(FilePath) ? JsonUtility.FromJson<Store>(File.ReadAllText(FilePath)) : new Store();
    internal static void Drop() => data = null;

    public static int GetInt(string key, int defaultValue = 0) => D.ints.TryGetValue(key, out int v) ? v : defaultValue;
    public static string GetString(string key, string defaultValue = "") => D.strings.TryGetValue(key, out string v) ? v : defaultValue;
    public static void SetInt(string key, int value) { DeleteKey(key); D.ints[key] = value; }
    public static void SetString(string key, string value) { DeleteKey(key); D.strings[key] = value; }
    static void DeleteKey(string key) { D.ints.Remove(key); D.strings.Remove(key); }
    public static void DeleteAll() {
        data = new Store();
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
    public static void Save() {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonUtility.ToJson(D, true));
    }
}

public static class JsonUtility {
    /// <summary>
    /// Unlike Unity's JsonUtility, only public fields are written, so private [SerializeField]
    /// fields are lost, and dictionaries are handled, which Unity skips.
    /// </summary>
    static readonly JsonSerializerOptions plain = new() {
        IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        // Unity's serializer writes fields, never properties.
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { info => {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
        } } }
    };
    static readonly JsonSerializerOptions pretty = new(plain) { WriteIndented = true };

    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) =>
        obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain);
    public static T FromJson<T>(string json) =>
        string.IsNullOrEmpty(json) ? default(T) : JsonSerializer.Deserialize<T>(json, plain);
}
