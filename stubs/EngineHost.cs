// Stand-in for the Unity engine (not Unity's code): the host, scenes, the frame loop, lifecycle and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

public static class EngineHost {
    static readonly Dictionary<string, Action> scenes = new();

    public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;
    public static int ScreenHeight { get; set; } = 1920;
    public static string PersistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "persistent");

    public static void RegisterScene(string name, Action build) => scenes[name] = build;

    public static void LoadScene(string name) {
        if (!scenes.TryGetValue(name, out Action build)) {
            Debug.LogError("Scene '" + name + "' is not registered.");
            return;
        }
        Engine.Destroy(Engine.Live<GameObject>().FindAll(g => g.tr.parentT is null && !g.template && !g.keep));
        Application.loadedLevelName = name;
        Engine.building = true;
        try { build(); } finally { Engine.building = false; }
        foreach (MonoBehaviour m in Engine.Live<MonoBehaviour>()) Engine.Refresh(m);
    }

    public static void Step(int frames = 1) { while (frames-- > 0) Engine.Frame(); }
    public static void StepSeconds(float seconds) => Step((int)Math.Ceiling(seconds * 60.0 - 1e-4));
    public static void PressKey(KeyCode key) => Engine.pressed.Add(key);

    public static void SendApplicationPause(bool pause) {
        foreach (MonoBehaviour m in Engine.Live<MonoBehaviour>())
            if (m.enabledCalled) Engine.Call(m, "OnApplicationPause", pause);
    }

    public static GameObject CreatePrefab(string name) => new GameObject(name) { template = true };

    // Host settings go back to their defaults, except the data path: saved prefs outlive a reset.
    public static void Reset() {
        Engine.Destroy(Engine.Live<GameObject>().FindAll(g => g.tr.parentT is null));
        // Objects made by OnDisable/OnDestroy during the teardown go too.
        foreach (Object o in Engine.all) o.destroyed |= o is GameObject || o is Component;
        foreach (IList l in new IList[] { Engine.all, Engine.coroutines, Engine.invokes, Engine.loads }) l.Clear();
        Engine.pressed.Clear();
        Engine.keys.Clear();
        Engine.building = false;
        Engine.frame = 0;
        Resources.cache.Clear();
        PlayerPrefs.Drop();
        Time.now = Time.real = 0;
        Time.timeScale = 1;
        Time.deltaTime = 1 / 60f;
        Application.loadedLevelName = "";
        Application.targetFrameRate = -1;
        SystemLanguage = SystemLanguage.English;
        ScreenHeight = 1920;
    }
}

static class Engine {
    internal sealed class Pending { public MonoBehaviour owner; public string method; public double at; }

    internal static readonly List<Object> all = new();
    internal static readonly List<Coroutine> coroutines = new();
    internal static readonly List<Pending> invokes = new();
    internal static readonly List<AsyncOperation> loads = new();
    internal static HashSet<KeyCode> pressed = new(), keys = new();
    // While a scene is being built, Awake/OnEnable wait until the builder returns.
    internal static bool building;
    internal static int frame;
    const double Tick = 1.0 / 60, Eps = 1e-5;
    const BindingFlags Any = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static List<T> Live<T>() where T : Object => all.FindAll(o => o is T && !o.destroyed).ConvertAll(o => (T)o);

    internal static void Frame() {
        frame++;
        (keys, pressed) = (pressed, new());
        // Each frame moves real time by exactly 1/60 s, not by the wall clock as in Unity, and
        // scaled time by that amount times timeScale.
        Time.real += Tick;
        Time.deltaTime = (float)(Tick * Time.timeScale);
        Time.now += Tick * Time.timeScale;
        all.RemoveAll(o => o.destroyed);

        List<MonoBehaviour> ms = Live<MonoBehaviour>();
        foreach (MonoBehaviour m in ms)
            if (m.enabledCalled && !m.started) {
                m.started = true;
                if (Call(m, "Start") is IEnumerator routine) m.StartCoroutine(routine);
            }
        foreach (MonoBehaviour m in ms) if (m.enabledCalled && m.started) Call(m, "Update");

        foreach (Coroutine co in coroutines.ToArray()) if (!co.done && Ready(co)) Advance(co);
        coroutines.RemoveAll(c => c.done);

        foreach (Pending p in invokes.ToArray())
            if (Time.now + Eps >= p.at && invokes.Remove(p) && !p.owner.destroyed) Call(p.owner, p.method);
        // A scene load finishes in the first frame that allows activation, with no loading in
        // between, unlike Unity's asynchronous load.
        foreach (AsyncOperation op in loads.ToArray())
            if (op.allowSceneActivation && loads.Remove(op)) {
                EngineHost.LoadScene(op.scene);
                op.done = true;
            }
        keys.Clear();
    }

    /// <summary>
    /// A coroutine never resumes twice in one frame. Yields other than WaitForSeconds, a Coroutine
    /// or an AsyncOperation (such as WaitUntil or WaitForEndOfFrame) only wait until the next frame
    /// here, unlike Unity.
    /// </summary>
    static bool Ready(Coroutine co) => co.frame < frame && (!double.IsNaN(co.until) ? Time.now + Eps >= co.until
        : co.wait is Coroutine c ? c.done : !(co.wait is AsyncOperation op) || op.isDone);

    internal static void Advance(Coroutine co) {
        co.frame = frame;
        co.until = double.NaN;
        co.wait = null;
        try { co.done |= !co.routine.MoveNext(); } catch (Exception e) {
            co.done = true;
            Debug.LogError(e);
        }
        if (co.done) return;
        object y = co.routine.Current;
        if (y is WaitForSeconds w) co.until = Time.now + w.seconds;
        else if (y is IEnumerator nested) co.wait = co.owner.StartCoroutine(nested);
        else co.wait = y;
    }

    internal static bool CanRun(MonoBehaviour m) => !m.destroyed && !m.dying && !m.go.dying && m.go.Live && m.go.activeInHierarchy;

    // Sends what the state calls for: Awake once when first active, then OnEnable/OnDisable as it
    // turns on and off. Inactive or dying ends its coroutines.
    internal static void Refresh(Component c) {
        if (!(c is MonoBehaviour m)) return;
        bool run = CanRun(m);
        if (!run) m.StopAllCoroutines();
        else if (building) return;
        else if (!m.awoken) {
            m.awoken = true;
            Call(m, "Awake");
            Refresh(m);
            return;
        }
        bool on = run && m.enabled;
        if (on != m.enabledCalled) {
            m.enabledCalled = on;
            Call(m, on ? "OnEnable" : "OnDisable");
        }
    }

    internal static void RefreshTree(GameObject g) {
        foreach (MonoBehaviour m in g.GetComponentsInChildren<MonoBehaviour>(true)) Refresh(m);
    }

    /// <summary>
    /// Everything is marked destroyed within this call, after OnDisable and then OnDestroy; Unity's
    /// Object.Destroy completes only at the end of the frame.
    /// </summary>
    internal static void Destroy(IEnumerable<Object> targets) {
        List<GameObject> roots = new(), gos = new();
        List<Component> comps = new();
        foreach (Object o in targets) {
            if (o is null || o.destroyed || o.dying) continue;
            if (o is GameObject root) {
                roots.Add(root);
                foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                    if (!t.go.dying) {
                        t.go.dying = true;
                        gos.Add(t.go);
                        comps.AddRange(t.go.comps);
                    }
            } else if (o is Transform) Debug.LogError("Can't destroy a Transform.");
            else if (o is Component c) comps.Add(c);
            else o.destroyed = true;
        }
        foreach (Component c in comps) c.dying = true;
        foreach (Component c in comps) Refresh(c);
        foreach (Component c in comps) if (c is MonoBehaviour m && m.awoken) Call(m, "OnDestroy");
        foreach (Component c in comps) {
            c.destroyed = true;
            c.go.comps.Remove(c);
        }
        foreach (GameObject g in gos) g.destroyed = true;
        foreach (GameObject g in roots) g.tr.Link(null);
    }

    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();

    // The most derived method of that name and parameter count, public or not.
    internal static MethodInfo Find(Type type, string name, int argc) {
        var key = (type, name, argc);
        if (methods.TryGetValue(key, out MethodInfo found)) return found;
        for (Type t = type; t != null && found == null; t = t.BaseType)
            foreach (MethodInfo mi in t.GetMethods(Any))
                if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) {
                    found = mi;
                    break;
                }
        return methods[key] = found;
    }

    // As Unity's player does, an exception in a message is logged and the frame goes on.
    internal static object Call(object target, string name, params object[] args) {
        MethodInfo mi = Find(target.GetType(), name, args.Length);
        if (mi == null) return null;
        try { return mi.Invoke(target, args); } catch (TargetInvocationException e) {
            Debug.LogError(e.InnerException);
            return null;
        }
    }

    internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject src = original as GameObject ?? (original as Component)?.go;
        if (src is null) {
            Object copy = map[original] = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject root = CopyTree(src, map);
        foreach (var pair in map) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
        root.name = src.name + "(Clone)";
        root.tr.localPosition = position ?? src.tr.position;
        root.tr.localRotation = rotation ?? root.tr.localRotation;
        RefreshTree(root);
        return map[original];
    }

    static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map) {
        var g = new GameObject(s.name) { layer = s.layer, active = s.active };
        map[s] = g;
        map[s.tr] = g.tr;
        foreach (Component c in s.comps) if (!(c is Transform)) map[c] = g.Attach(c.GetType());
        foreach (Transform child in s.tr.children) CopyTree(child.go, map).tr.Link(g.tr);
        return g;
    }

    static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new();

    // The fields Unity would serialize: public or [SerializeField], not static, readonly or [NonSerialized].
    static List<FieldInfo> Fields(Type type) {
        if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
        list = new();
        for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(Any))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                    list.Add(f);
        return fieldCache[type] = list;
    }

    static bool Serializable(Type t) {
        if (t.IsArray) return Serializable(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
        // Any value type passes here, and lists or arrays of lists nest freely; Unity needs custom
        // structs to be [Serializable] and skips nested collections.
        return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth) {
        foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
    }

    // Objects in the copied hierarchy are remapped, others shared; lists, arrays, events and
    // [Serializable] values are copied.
    static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
        // A null [Serializable] class field stays null in the copy, while Unity's serializer gives
        // it a fresh default instance.
        if (v == null || v is string || v.GetType().IsValueType) return v;
        if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
        if (v is UnityEventBase e) {
            var n = (UnityEventBase)Activator.CreateInstance(v.GetType(), true);
            foreach (Delegate d in e.calls)
                n.calls.Add(d.Target is Object t && map.TryGetValue(t, out Object mt) ? Delegate.CreateDelegate(d.GetType(), mt, d.Method) : d);
            return n;
        }
        if (depth > 10) return null;
        if (v is Array a) {
            var n = (Array)a.Clone();
            for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
            return n;
        }
        if (v is IList l) {
            var n = (IList)Activator.CreateInstance(v.GetType());
            foreach (object x in l) n.Add(CopyValue(x, map, depth + 1));
            return n;
        }
        Type type = v.GetType();
        object c = type.GetConstructor(Any & ~BindingFlags.DeclaredOnly, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
        CopyFields(v, c, map, depth + 1);
        return c;
    }
}
