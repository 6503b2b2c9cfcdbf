// Stand-in for the Unity engine's object model and frame loop (UnityEngine); not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine {

/// <summary>
/// Imitates UnityEngine's object model in memory: GameObjects own their components in a list, the
/// static Engine keeps every object, component, coroutine, timer and pending destroy, and each Step
/// runs Start, Update, coroutines, Invoke timers, the animator, physics and camera ticks, then due
/// destroys, in that order; Instantiate copies the fields of a whole object tree by reflection,
/// much as the engine's serializer does.
/// </summary>
[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

public class Object {
    string objName;
    internal bool destroyed;
    public virtual string name { get => objName; set => objName = value; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object o) => o is Object x ? this == x : o is null && destroyed;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    // As the engine: a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) {
        if (a is null) return b is null || b.destroyed;
        if (b is null) return a.destroyed;
        return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone.Copy(original, position, rotation);
    public static void Destroy(Object obj, float t = 0) { if (obj is not null) Engine.doomed.Add((obj, Engine.now + t)); }
    /// <summary>Components of active objects.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object => Engine.components.Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
}

public sealed class GameObject : Object {
    internal readonly List<Component> comps = new();
    bool active = true;
    public Transform transform { get; internal set; }
    public GameObject(string name) {
        this.name = name;
        transform = new Transform();
        Attach(transform);
        Engine.objects.Add(this);
    }
    internal void Attach(Component c) {
        c.gameObject = this;
        comps.Add(c);
        if (c is not Transform) Engine.components.Add(c);
    }
    public bool activeSelf => active;
    internal void SetActiveRaw(bool value) => active = value;
    public bool activeInHierarchy => !destroyed && active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);
    public void SetActive(bool value) {
        if (active == value || destroyed) return;
        active = value;
        RefreshTree();
    }
    // Brings every behaviour of the tree in line with its active state: Awake, OnEnable, OnDisable.
    internal void RefreshTree() {
        foreach (var b in GetComponentsInChildren<Behaviour>(true)) b.Refresh();
    }
    /// <summary>
    /// Matches whole names only in this stub, unlike Unity, where GameObject.Find also takes a '/'
    /// separated hierarchy path.
    /// </summary>
    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    /// <summary>Awake and OnEnable at once when active; a RectTransform replaces the Transform.</summary>
    public T AddComponent<T>() where T : Component {
        if (transform is T t) return t;
        if (typeof(T) == typeof(RectTransform)) { ReplaceTransform(new RectTransform()); return (T)(Component)transform; }
        var c = (T)Activator.CreateInstance(typeof(T), true);
        Attach(c);
        Clone.Fill(c, 0);
        if (c is Behaviour b) b.Refresh();
        return c;
    }
    internal void ReplaceTransform(Transform t) {
        var old = transform;
        t.localPosition = old.localPosition; t.localRotation = old.localRotation;
        t.parentT = old.parentT;
        if (old.parentT is not null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
        t.children.AddRange(old.children);
        foreach (var ch in t.children) ch.parentT = t;
        t.gameObject = this;
        comps[comps.IndexOf(old)] = t;
        transform = t;
        old.destroyed = true;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    // The object itself is searched whatever its state; below it, children that are active (activeSelf).
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
        var list = new List<T>();
        void Walk(GameObject go) {
            list.AddRange(go.comps.OfType<T>());
            foreach (var ch in go.transform.children.ToArray())
                if (includeInactive || ch.gameObject.activeSelf) Walk(ch.gameObject);
        }
        Walk(this);
        return list.ToArray();
    }
    public T GetComponentInParent<T>() {
        for (var t = transform; t is not null; t = t.parentT) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
        return default;
    }
}

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Transform : Component, IEnumerable {
    internal Transform parentT;
    internal readonly List<Transform> children = new();
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 position {
        get => parentT is null ? localPosition : parentT.position + parentT.rotation * localPosition;
        set => localPosition = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
    }
    public Quaternion rotation {
        get => parentT is null ? localRotation : parentT.rotation * localRotation;
        set => localRotation = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
    }
    public Vector3 forward => rotation * Vector3.forward;
    public Transform parent => parentT;
    public void SetParent(Transform p, bool worldPositionStays) {
        Vector3 pos = position; Quaternion rot = rotation;
        parentT?.children.Remove(this);
        parentT = p;
        p?.children.Add(this);
        if (worldPositionStays) { position = pos; rotation = rot; }
        gameObject.RefreshTree();
    }
    public Transform Find(string n) {
        Transform t = this;
        foreach (var part in n.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t is null) return null; }
        return t;
    }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    public void LookAt(Vector3 worldPosition) {
        var d = worldPosition - position;
        if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d);
    }
}

public class RectTransform : Transform {
    public Vector2 sizeDelta { get; set; }
}

public class Behaviour : Component {
    bool isEnabled = true;
    [NonSerialized] internal bool awoken, live, started;
    public bool enabled { get => isEnabled; set { if (isEnabled == value) return; isEnabled = value; Refresh(); } }
    public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    internal void Refresh() {
        if (destroyed) return;
        bool on = gameObject.activeInHierarchy;
        if (on && !awoken) { awoken = true; Engine.Send(this, "Awake"); }
        if (!on) Engine.StopRoutines(this);
        bool want = isActiveAndEnabled;
        if (want != live) { live = want; Engine.Send(this, want ? "OnEnable" : "OnDisable"); }
    }
}

public class MonoBehaviour : Behaviour {
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    public void Invoke(string methodName, float time) => Engine.timers.Add(new Engine.Timer { owner = this, method = methodName, due = Engine.now + time });
    public void CancelInvoke() => Engine.timers.RemoveAll(t => t.owner == this);
    public void CancelInvoke(string methodName) => Engine.timers.RemoveAll(t => t.owner == this && t.method == methodName);
}

public class YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}
public class AsyncOperation : YieldInstruction {
    public bool isDone => IsDone();
    internal virtual bool IsDone() => true;
    // Called when the waiting coroutine is next resumed; may wait for the work to end.
    internal virtual bool Ready() => isDone;
}
public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new();
    internal object wait;
    internal int frame;
    internal double resumeAt;
    internal bool done;
}

// Copies of object trees for Instantiate, and the serializer's filling of new components.
static class Clone {
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
    static readonly Assembly self = typeof(Clone).Assembly;

    // Fields the engine's serializer keeps: public or [SerializeField]; for the stand-in's own components, all of them.
    static FieldInfo[] Fields(Type type) {
        if (fieldCache.TryGetValue(type, out var fs)) return fs;
        var list = new List<FieldInfo>();
        for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == self))
                    list.Add(f);
        return fieldCache[type] = list.ToArray();
    }

    static bool IsDataClass(Type t) => t.IsClass && !t.IsAbstract && t.IsSerializable && !t.IsArray && t != typeof(string)
        && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;

    static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
        ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

    internal static void Fill(object o, int depth) {
        if (depth > 6) return;
        foreach (var f in Fields(o.GetType()))
            if (f.GetValue(o) == null && IsDataClass(f.FieldType)) { var v = New(f.FieldType); Fill(v, depth + 1); f.SetValue(o, v); }
    }

    internal static Object Copy(Object original, Vector3 pos, Quaternion rot) {
        var src = original as GameObject ?? (original as Component)?.gameObject;
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var copy = CopyTree(src, map);
        foreach (var kv in map.ToArray())
            if (kv.Key is Component from && from is not Transform)
                foreach (var f in Fields(from.GetType()))
                    if (TryCopy(f.GetValue(from), map, from.GetType().Assembly == self || f.DeclaringType.Assembly == self, 0, out var v)) f.SetValue(kv.Value, v);
        copy.name = src.name + "(Clone)";
        var t = copy.transform;
        t.localPosition = pos; t.localRotation = rot;
        copy.RefreshTree();
        return original is GameObject ? copy : (Object)map[original];
    }

    static GameObject CopyTree(GameObject src, Dictionary<object, object> map) {
        var go = new GameObject(src.name);
        go.SetActiveRaw(src.activeSelf);
        if (src.transform is RectTransform rt) go.ReplaceTransform(new RectTransform { sizeDelta = rt.sizeDelta });
        var t = go.transform;
        t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation;
        map[src] = go; map[src.transform] = t;
        foreach (var c in src.comps)
            if (c is not Transform) { var n = (Component)Activator.CreateInstance(c.GetType(), true); go.Attach(n); map[c] = n; }
        foreach (var ch in src.transform.children) {
            var cc = CopyTree(ch.gameObject, map);
            cc.transform.parentT = t; t.children.Add(cc.transform);
        }
        return go;
    }

    // The serializer's copy of a field value; false leaves the field as the new component's constructor made it.
    static bool TryCopy(object v, Dictionary<object, object> map, bool builtin, int depth, out object result) {
        result = v;
        switch (v) {
            case null: return true;
            case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
            case Events.UnityEventBase: result = Activator.CreateInstance(v.GetType(), true); return true;
        }
        var t = v.GetType();
        if (t.IsValueType || v is string) return true;
        if (depth > 6) return builtin;
        if (v is Array a) {
            var na = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) { TryCopy(a.GetValue(i), map, builtin, depth + 1, out var e); na.SetValue(e, i); }
            result = na; return true;
        }
        if (IsDataClass(t)) {
            var n = New(t);
            foreach (var f in Fields(t)) if (TryCopy(f.GetValue(v), map, builtin, depth + 1, out var fv)) f.SetValue(n, fv);
            result = n; return true;
        }
        return builtin;
    }
}

public static class Time {
    public static float time => (float)Engine.now;
    public static float deltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
}
}

namespace UnityStandIn {
using UnityEngine;

/// <summary>The frame loop that the example and the tests drive, and the settable input.</summary>
public static class Engine {
    internal static readonly List<GameObject> objects = new();
    internal static readonly List<Component> components = new();
    internal static readonly List<Coroutine> routines = new();
    internal static readonly List<Timer> timers = new();
    internal static readonly List<(Object obj, double due)> doomed = new();
    internal static readonly List<(int frame, Action act)> posted = new();
    internal static double now;
    internal sealed class Timer { public MonoBehaviour owner; public string method; public double due; }
    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();
    const double Eps = 1e-4;

    public static bool QuitRequested { get; set; }
    public static List<string> OpenedUrls { get; } = new();
    public static float CompassHeading { get; set; }
    public static DeviceOrientation DeviceOrientation { get; set; }
    public static Vector3 MousePosition { get; set; }
    public static void PressKey(KeyCode key) => Input.pending.Add(key);

    public static void Reset() {
        foreach (var o in objects) o.destroyed = true;
        foreach (var c in components) c.destroyed = true;
        objects.Clear(); components.Clear(); routines.Clear(); timers.Clear(); doomed.Clear(); posted.Clear();
        now = 0; Time.deltaTime = 0; Time.frameCount = 0;
        Input.pending.Clear(); Input.down.Clear(); Input.compass.enabled = false;
        CompassHeading = 0; DeviceOrientation = DeviceOrientation.Unknown; MousePosition = Vector3.zero;
        QuitRequested = false; OpenedUrls.Clear();
        Physics.overlaps.Clear(); Camera.current = null; Sensor.Reset();
    }

    public static void Run(float seconds, float dt = 0.02f) {
        double end = now + seconds;
        while (now < end - Eps && !QuitRequested) Step(dt);
    }

    public static void Step(float dt) {
        Time.frameCount++;
        Time.deltaTime = dt;
        now += dt;
        Input.down.Clear(); Input.down.UnionWith(Input.pending); Input.pending.Clear();
        for (int pass = 0; pass < 10; pass++) {
            var toStart = Behaviours().Where(b => !b.started && b.isActiveAndEnabled).ToList();
            if (toStart.Count == 0) break;
            foreach (var b in toStart) if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
        }
        // Only Start and Update are sent in a step; this stub never sends FixedUpdate or
        // LateUpdate, which Unity calls every frame.
        foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
        foreach (var c in routines.ToArray()) if (!c.done && Ready(c)) Advance(c);
        routines.RemoveAll(c => c.done);
        foreach (var p in posted.Where(p => p.frame < Time.frameCount).ToList()) { posted.Remove(p); Guard(p.act); }
        foreach (var t in timers.ToArray()) {
            if (now < t.due - Eps || !timers.Contains(t)) continue;
            timers.Remove(t);
            if (t.owner.destroyed) continue;
            var m = Method(t.owner.GetType(), t.method, 0);
            if (m == null) Debug.LogError("Trying to Invoke method: " + t.owner.GetType().Name + "." + t.method + " couldn't be called.");
            else Call(t.owner, m, null);
        }
        Animator.Tick(dt);
        Physics.Tick(dt);
        Camera.Render();
        for (int pass = 0; pass < 10; pass++) {
            var due = doomed.Where(d => d.due <= now + Eps).ToList();
            if (due.Count == 0) break;
            foreach (var d in due) { doomed.Remove(d); Kill(d.obj); }
        }
        Input.down.Clear();
    }

    static List<MonoBehaviour> Behaviours() => components.OfType<MonoBehaviour>().ToList();

    internal static void Post(Action act) => posted.Add((Time.frameCount, act));
    static void Guard(Action act) { try { act(); } catch (Exception e) { Debug.LogException(e); } }

    internal static MethodInfo Method(Type type, string name, int args) {
        if (methods.TryGetValue((type, name, args), out var m)) return m;
        for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
        return methods[(type, name, args)] = m;
    }
    static void Call(object target, MethodInfo m, object[] args) {
        try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
        catch (Exception e) { Debug.LogException(e); }
    }
    /// <summary>Sends a message (a method found by name, private ones too): with arg, a one-parameter method is preferred.</summary>
    internal static bool Send(Component c, string name, object arg = null) {
        var t = c.GetType();
        var m = arg != null ? Method(t, name, 1) : null;
        if (m != null) { Call(c, m, new[] { arg }); return true; }
        if ((m = Method(t, name, 0)) != null) { Call(c, m, null); return true; }
        return false;
    }
    internal static bool SendToObject(GameObject go, string name, object arg = null) {
        bool any = false;
        foreach (var b in go.GetComponents<MonoBehaviour>()) if (!b.destroyed) any |= Send(b, name, arg);
        return any;
    }

    internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine) {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (!owner.gameObject.activeInHierarchy) {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = owner };
        c.stack.Push(routine);
        routines.Add(c);
        Advance(c);
        return c;
    }
    internal static void StopRoutines(MonoBehaviour owner) { foreach (var c in routines) if (c.owner == (object)owner) c.done = true; }
    internal static void StopRoutines(Behaviour b) { if (b is MonoBehaviour m) StopRoutines(m); }

    static bool Ready(Coroutine c) {
        if (c.owner.destroyed) { c.done = true; return false; }
        if (c.frame == Time.frameCount) return false;
        return c.wait switch {
            WaitForSeconds => now >= c.resumeAt - Eps,
            Coroutine other => other.done,
            AsyncOperation op => op.Ready(),
            _ => true,
        };
    }
    // Runs the coroutine to its next yield; a yielded IEnumerator runs nested, and its end resumes the outer one.
    static void Advance(Coroutine c) {
        while (!c.done) {
            var top = c.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); c.done = true; return; }
            if (!more) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
            if (top.Current is IEnumerator inner) { c.stack.Push(inner); continue; }
            c.wait = top.Current;
            c.frame = Time.frameCount;
            if (c.wait is WaitForSeconds w) c.resumeAt = now + w.seconds;
            return;
        }
    }

    internal static void Kill(Object o) {
        if (o is null || o.destroyed) return;
        if (o is GameObject go) {
            foreach (var ch in go.transform.children.ToArray()) Kill(ch.gameObject);
            foreach (var c in go.comps.ToArray()) if (c is not Transform) Kill(c);
            go.transform.parentT?.children.Remove(go.transform);
            go.transform.parentT = null;
            go.transform.destroyed = true;
            objects.Remove(go);
        } else if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
        else if (o is Component c) {
            if (c is Behaviour b) {
                if (b.live) { b.live = false; Send(b, "OnDisable"); }
                if (b.awoken) Send(b, "OnDestroy");
                StopRoutines(b);
                timers.RemoveAll(t => t.owner == (object)b);
            }
            c.gameObject.comps.Remove(c);
            components.Remove(c);
        }
        o.destroyed = true;
    }
}
}
