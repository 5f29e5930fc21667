// Stand-in for the Unity engine (not Unity's code): objects, components, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Object {
    static int nextId;
    readonly int id = ++nextId;
    string objName = "";
    // dying: OnDisable/OnDestroy are running; not null until destroyed is set.
    internal bool destroyed, dying;

    public Object() => Engine.all.Add(this);

    public virtual string name { get => objName; set => objName = value; }
    public int GetInstanceID() => id;

    public static bool operator ==(Object a, Object b) {
        bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
    public override int GetHashCode() => id;

    public static Object Instantiate(Object original) => Engine.Clone(original, null, null);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
        Engine.Clone(original, position, rotation);
    public static void Destroy(Object obj) => Engine.Destroy(new[] { obj });
    public static void DontDestroyOnLoad(Object target) {
        GameObject g = target as GameObject ?? (target as Component)?.go;
        if (g is null) return;
        if (g.tr.parentT is null) g.keep = true;
        else Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects.");
    }
    public static T FindObjectOfType<T>() where T : Object {
        foreach (Object o in Engine.all) {
            GameObject g = o as GameObject ?? (o as Component)?.go;
            if (o is T t && !o.destroyed && !(g is null) && g.Live && g.activeInHierarchy) return t;
        }
        return null;
    }
}

public sealed class GameObject : Object {
    internal readonly List<Component> comps = new();
    internal readonly RectTransform tr;
    // template: root of a prefab (not in any scene); keep: marked DontDestroyOnLoad.
    internal bool template, keep, active = true;
    public int layer;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) {
        this.name = name;
        // Every GameObject gets a RectTransform here, where Unity gives a plain Transform to
        // objects outside UI, so sizeDelta and anchoredPosition exist on all objects.
        tr = new RectTransform { go = this };
        comps.Add(tr);
    }

    public Transform transform => tr;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (tr.parentT is null || tr.parentT.go.activeInHierarchy);
    internal bool Live => !destroyed && (tr.parentT is null ? !template : tr.parentT.go.Live);

    public void SetActive(bool value) {
        if (active != value) { active = value; Engine.RefreshTree(this); }
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType) {
        Component c = Attach(componentType);
        Engine.Refresh(c);
        return c;
    }
    internal Component Attach(Type type) {
        var c = (Component)Activator.CreateInstance(type, true);
        c.go = this;
        comps.Add(c);
        return c;
    }
    public T GetComponent<T>() {
        foreach (Component c in comps) if (c is T t) return t;
        return default(T);
    }
    public T[] GetComponentsInChildren<T>(bool includeInactive) {
        List<T> found = new();
        Collect(includeInactive, found);
        return found.ToArray();
    }
    void Collect<T>(bool includeInactive, List<T> found) {
        if (!includeInactive && !activeInHierarchy) return;
        foreach (Component c in comps) if (c is T t) found.Add(t);
        foreach (Transform child in tr.children) child.go.Collect(includeInactive, found);
    }
    public static GameObject Find(string name) {
        foreach (Object o in Engine.all)
            if (o is GameObject g && !g.destroyed && g.name == name && g.Live && g.activeInHierarchy) return g;
        return null;
    }
}

public class Component : Object {
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.tr;
    public override string name { get => go.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component {
    [SerializeField] bool m_Enabled = true;
    public bool enabled {
        get => m_Enabled;
        set { if (m_Enabled != value) { m_Enabled = value; Engine.Refresh(this); } }
    }
}

public class MonoBehaviour : Behaviour {
    // enabledCalled: OnEnable ran and OnDisable has not since.
    internal bool awoken, enabledCalled, started;

    public Coroutine StartCoroutine(IEnumerator routine) {
        if (!Engine.CanRun(this)) {
            Debug.LogError("Coroutine couldn't be started: '" + name + "' is inactive.");
            return null;
        }
        var co = new Coroutine { owner = this, routine = routine };
        Engine.coroutines.Add(co);
        Engine.Advance(co);
        return co;
    }
    public Coroutine StartCoroutine(string methodName) => StartByName(methodName, new object[0]);
    public Coroutine StartCoroutine(string methodName, object value) => StartByName(methodName, new[] { value });
    Coroutine StartByName(string methodName, object[] args) {
        if (Engine.Call(this, methodName, args) is IEnumerator routine) return StartCoroutine(routine);
        Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
        return null;
    }
    public void StopCoroutine(Coroutine routine) {
        if (routine != null) routine.done = true;
    }
    public void StopAllCoroutines() {
        foreach (Coroutine co in Engine.coroutines) if (ReferenceEquals(co.owner, this)) co.done = true;
    }
    public void Invoke(string methodName, float time) {
        if (Engine.Find(GetType(), methodName, 0) == null)
            Debug.LogWarning("Invoke: no method " + GetType().Name + "." + methodName);
        Engine.invokes.Add(new Engine.Pending { owner = this, method = methodName, at = Time.now + time });
    }
}

public class Transform : Component {
    internal Transform parentT;
    internal readonly List<Transform> children = new();
    [field: SerializeField] public Vector3 localPosition { get; set; }
    [field: SerializeField] public Quaternion localRotation { get; set; } = Quaternion.identity;
    [field: SerializeField] public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 position {
        // Only adds the parent's position; Unity's world position also applies the parents'
        // rotation and scale, which this stub does not model.
        get => parentT is null ? localPosition : parentT.position + localPosition;
        set => localPosition = parentT is null ? value : value - parentT.position;
    }
    public Transform parent { get => parentT; set => SetParent(value); }

    // Keeps the world position, as Unity's SetParent does by default.
    public void SetParent(Transform p) {
        if (ReferenceEquals(p, parentT)) return;
        for (Transform t = p; !(t is null); t = t.parentT)
            if (ReferenceEquals(t, this)) throw new ArgumentException("Can't parent '" + name + "' under itself.");
        Vector3 world = position;
        Link(p);
        position = world;
        Engine.RefreshTree(go);
    }
    internal void Link(Transform p) {
        if (!(parentT is null)) parentT.children.Remove(this);
        parentT = p;
        if (!(p is null)) p.children.Add(this);
    }
}

public class RectTransform : Transform {
    [field: SerializeField] public Vector2 sizeDelta { get; set; }
    [field: SerializeField] public Vector2 anchoredPosition { get; set; }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal object wait;
    internal double until = double.NaN;
    internal int frame;
    internal bool done;
    internal Coroutine() { }
}

public sealed class AsyncOperation : YieldInstruction {
    internal readonly string scene;
    internal bool done;
    internal AsyncOperation(string scene) => this.scene = scene;
    public bool isDone => done;
    /// <summary>
    /// Stays at 0.9 until done; Unity's rises from 0 while the scene loads.
    /// </summary>
    public float progress => done ? 1f : 0.9f;
    public bool allowSceneActivation { get; set; } = true;
}
