// Stand-in for the Unity engine's audio, animation, physics, camera and texture parts (UnityEngine); not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityStandIn;

namespace UnityEngine {

public sealed class AudioClip : Object {
    public float length { get; private set; }
    /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
}

public class AudioSource : Behaviour {
    public AudioClip clip;
    public float spatialBlend;
    float vol = 1;
    /// <summary>Clamped to 0..1, as the engine's.</summary>
    public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
    public bool playOnAwake = true, loop;
    [NonSerialized] bool playing, paused;
    [NonSerialized] double start, pausedAt, oneShotEnd;
    bool ClipPlaying => playing && !paused && clip != null && (loop || Engine.now - start < clip.length);
    /// <summary>True from Play until the clip's length has run (not while paused), or while a one-shot lasts.</summary>
    public bool isPlaying => ClipPlaying || (!paused && Engine.now < oneShotEnd);
    /// <summary>Starts the clip; after Pause it resumes where it was.</summary>
    public void Play() {
        if (paused && playing) start = Engine.now - pausedAt; else start = Engine.now;
        playing = true; paused = false;
    }
    /// <summary>Seconds of the clip played so far.</summary>
    public float time => (float)(!playing ? 0 : paused ? pausedAt : Engine.now - start);
    public void Stop() { playing = paused = false; oneShotEnd = 0; }
    public void Pause() { if (ClipPlaying) { pausedAt = Engine.now - start; paused = true; } }
    public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
    public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotEnd = Math.Max(oneShotEnd, Engine.now + clip.length); }
}

public sealed class AnimationEvent {
    public float time;
    public string functionName;
}

public sealed class AnimationClip : Object {
    internal readonly List<AnimationEvent> evs = new();
    public float length = 1;
    /// <summary>Root motion in the object's own axes, metres a second.</summary>
    public Vector3 averageSpeed;
    /// <summary>Settable here; a clip that does not loop stops (and fires an event at its end once).</summary>
    public bool isLooping = true;
    public AnimationEvent[] events => evs.ToArray();
    public void AddEvent(AnimationEvent evt) => evs.Add(evt);
}

public class RuntimeAnimatorController : Object {
    public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips; }
    public AnimationClip[] animationClips { get; set; }
}

public class Animator : Behaviour {
    public RuntimeAnimatorController runtimeAnimatorController;
    public float speed = 1;
    [NonSerialized] AnimationClip current;
    [NonSerialized] float time;
    /// <summary>The state is the clip of that name; without normalizedTime a clip already playing goes on.</summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
        // The layer argument is never read, so every layer is treated alike; in Unity the layer
        // picks which state machine layer plays the state.
        var clip = runtimeAnimatorController?.animationClips?.FirstOrDefault(c => c != null && c.name == stateName);
        if (clip == null) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
        if (float.IsNegativeInfinity(normalizedTime)) { if (clip == current) return; normalizedTime = 0; }
        current = clip;
        time = normalizedTime * clip.length;
    }
    public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => current == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = current } };

    internal static void Tick(float dt) {
        foreach (var a in Engine.components.OfType<Animator>().ToList()) if (a.isActiveAndEnabled && a.current != null) a.Advance(dt * a.speed);
    }
    void Advance(float dt) {
        var clip = current;
        float len = clip.length, prev = time;
        bool loop = clip.isLooping && len > 0;
        if (!loop && prev >= len) return;
        time = loop ? prev + dt : Math.Min(prev + dt, len);
        // Root motion is always applied here, from the clip's averageSpeed; Unity moves the object
        // from the animation only when the Animator's applyRootMotion is on.
        transform.position += transform.rotation * clip.averageSpeed * (time - prev);
        foreach (var e in clip.events) {
            if (!loop) { if (e.time > prev && e.time <= time) Fire(e); continue; }
            for (double k = Math.Floor(prev / len), at; (at = k * len + e.time) <= time; k++) if (at > prev) Fire(e);
        }
    }
    void Fire(AnimationEvent e) {
        if (!Engine.SendToObject(gameObject, e.functionName, e)) Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver!");
    }
}

public struct AnimatorClipInfo {
    public AnimationClip clip { get; internal set; }
}

public class Rigidbody : Component {
    public Vector3 velocity;
    public float mass = 1;
    public bool isKinematic;
    [NonSerialized] internal Vector3 force;
    public void AddRelativeForce(Vector3 f) => force += transform.rotation * f;
    public void AddRelativeForce(float x, float y, float z) => AddRelativeForce(new Vector3(x, y, z));
}

/// <summary>Overlaps and ray hits use the collider's world axis-aligned box.</summary>
public abstract class Collider : Component {
    public bool enabled = true;
    public bool isTrigger;
    public Vector3 center;
    public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
    internal Vector3 WorldCenter => transform.position + transform.rotation * center;
    internal abstract Vector3 Extents();
}
public class BoxCollider : Collider {
    public Vector3 size = Vector3.one;
    internal override Vector3 Extents() {
        var q = transform.rotation;
        Vector3 ax = q * new Vector3(size.x / 2, 0, 0), ay = q * new Vector3(0, size.y / 2, 0), az = q * new Vector3(0, 0, size.z / 2);
        return new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
    }
}

public class Collision {
    /// <summary>
    /// The collider passed in is dropped, so handlers get a Collision with no other collider,
    /// gameObject or contacts, unlike Unity's Collision.
    /// </summary>
    internal Collision(Collider other) { }
}

public struct RaycastHit {
    public Collider collider { get; internal set; }
}

public static class Physics {
    internal static HashSet<(Collider, Collider)> overlaps = new();
    static List<Collider> Live() => Engine.components.OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();

    /// <summary>The nearest enabled collider of an active object along the ray (one holding the origin is not hit).</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) {
        hitInfo = default;
        var d = direction.normalized;
        float best = maxDistance;
        foreach (var c in Live()) {
            Vector3 lo = c.WorldCenter - c.Extents(), hi = c.WorldCenter + c.Extents();
            float tmin = 0, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
                float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float l = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, h = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
                if (Math.Abs(di) < 1e-9f) { if (o < l || o > h) tmin = float.PositiveInfinity; continue; }
                float t1 = (l - o) / di, t2 = (h - o) / di;
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            bool inside = origin.x > lo.x && origin.x < hi.x && origin.y > lo.y && origin.y < hi.y && origin.z > lo.z && origin.z < hi.z;
            if (tmin <= tmax && tmin <= best && !inside) { best = tmin; hitInfo = new RaycastHit { collider = c }; }
        }
        return hitInfo.collider != null;
    }

    // After the frame's movement: enter messages for pairs of colliders that start to overlap (world boxes).
    internal static void Tick(float dt) {
        // No gravity or drag is applied, so a body only speeds up from AddRelativeForce; Unity
        // pulls a Rigidbody down by gravity unless useGravity is off.
        foreach (var rb in Engine.components.OfType<Rigidbody>().ToList()) {
            if (!rb.gameObject.activeInHierarchy || rb.isKinematic) continue;
            rb.velocity += rb.force / rb.mass * dt;
            rb.force = Vector3.zero;
            rb.transform.position += rb.velocity * dt;
        }
        var cols = Live();
        var boxes = cols.Select(c => (c, lo: c.WorldCenter - c.Extents(), hi: c.WorldCenter + c.Extents())).ToList();
        var now = new HashSet<(Collider, Collider)>();
        var enters = new List<(Collider a, Collider b)>();
        for (int i = 0; i < boxes.Count; i++)
            for (int j = i + 1; j < boxes.Count; j++) {
                var (a, alo, ahi) = boxes[i]; var (b, blo, bhi) = boxes[j];
                if (a.gameObject == b.gameObject) continue;
                // Overlapping bodies are never pushed apart, and only enter messages are sent:
                // there is no stay or exit message as in Unity.
                if (alo.x > bhi.x || blo.x > ahi.x || alo.y > bhi.y || blo.y > ahi.y || alo.z > bhi.z || blo.z > ahi.z) continue;
                now.Add((a, b));
                if (!overlaps.Contains((a, b))) enters.Add((a, b));
            }
        overlaps = now;
        foreach (var (a, b) in enters) {
            if (!a || !b) continue;
            // Trigger messages go out even when neither object has a Rigidbody; Unity sends
            // OnTriggerEnter only when at least one side has one.
            if (a.isTrigger || b.isTrigger) { Engine.SendToObject(a.gameObject, "OnTriggerEnter", b); Engine.SendToObject(b.gameObject, "OnTriggerEnter", a); }
            else if (a.attachedRigidbody != null || b.attachedRigidbody != null) {
                // Any attached Rigidbody counts here, kinematic ones too; Unity sends
                // OnCollisionEnter only when at least one of the two bodies is non-kinematic.
                Engine.SendToObject(a.gameObject, "OnCollisionEnter", new Collision(b));
                Engine.SendToObject(b.gameObject, "OnCollisionEnter", new Collision(a));
            }
        }
    }
}

public class Camera : Behaviour {
    public float fieldOfView = 60;
    public RenderTexture targetTexture;
    /// <summary>The camera being drawn; after the frame's drawing, the last one drawn (null with none).</summary>
    public static Camera current { get; internal set; }
    internal static void Render() {
        current = null;
        foreach (var cam in Engine.components.OfType<Camera>().ToList()) {
            if (!cam.isActiveAndEnabled) continue;
            current = cam;
            foreach (var b in cam.GetComponents<MonoBehaviour>()) if (b.isActiveAndEnabled) Engine.Send(b, "OnPostRender");
        }
    }
}

public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
}
public sealed class RenderTexture : Texture {
    public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
}
public sealed class Texture2D : Texture {
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }
    internal static Texture2D FromPng(string file) {
        var head = new byte[24];
        using (var f = File.OpenRead(file)) f.ReadExactly(head, 0, Math.Min(24, (int)f.Length));
        int Be(int at) => head[at] << 24 | head[at + 1] << 16 | head[at + 2] << 8 | head[at + 3];
        return new Texture2D(Be(16), Be(20)) { name = Path.GetFileNameWithoutExtension(file) };
    }
    /// <summary>The stand-in draws nothing: the pixels stay blank.</summary>
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
    /// <summary>A real PNG (8-bit RGBA) of the texture's blank, transparent pixels.</summary>
    public byte[] EncodeToPNG() {
        var raw = new byte[(width * 4 + 1) * height];
        var packed = new MemoryStream();
        using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        Be(ihdr, 0, (uint)width); Be(ihdr, 4, (uint)height);
        ihdr[8] = 8; ihdr[9] = 6;
        Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", packed.ToArray()); Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }
    static void Be(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
    static void Chunk(Stream s, string type, byte[] data) {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var n = new byte[4]; Be(n, 0, (uint)data.Length); s.Write(n);
        s.Write(body);
        uint crc = 0xFFFFFFFF;
        foreach (var x in body) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
        Be(n, 0, ~crc); s.Write(n);
    }
}

public sealed class Shader : Object {
    /// <summary>
    /// This always gives a new Shader with that name; Unity's Shader.Find returns null when no
    /// shader of that name exists.
    /// </summary>
    public static Shader Find(string name) => new() { name = name };
}
public class Material : Object {
    public Material(Shader shader) { this.shader = shader; name = shader?.name; }
    public Shader shader { get; set; }
}
}
