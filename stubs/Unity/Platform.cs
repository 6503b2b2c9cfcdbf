// Stand-in for the Unity engine's platform services (UnityEngine: Debug, Random, Input, Application, SystemInfo, Resources; SceneManagement, Serialization); not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine {

public static class Debug {
    static readonly object gate = new();
    static void Write(string s) { lock (gate) { Console.Out.WriteLine(s); Console.Out.Flush(); } }
    public static void Log(object message) => Write(message?.ToString() ?? "Null");
    public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args));
    /// <summary>
    /// Warnings and errors go to standard output exactly as Log does, with no level marker and no
    /// stack trace, unlike Unity's console.
    /// </summary>
    public static void LogWarning(object message) => Write(message?.ToString() ?? "Null");
    public static void LogError(object message) => Write(message?.ToString() ?? "Null");
    public static void LogException(Exception exception) => Write(exception.ToString());
}

public static class Random {
    static System.Random rng = new();
    public static void InitState(int seed) => rng = new System.Random(seed);
    /// <summary>0 to 1, both included.</summary>
    public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));
    public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
}

public enum KeyCode {
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323,
}
public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

public class Compass {
    public bool enabled { get; set; }
    public float magneticHeading => Engine.CompassHeading;
}

public static class Input {
    internal static readonly HashSet<KeyCode> pending = new(), down = new();
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static Vector3 mousePosition => Engine.MousePosition;
    public static Compass compass { get; } = new();
    public static DeviceOrientation deviceOrientation => Engine.DeviceOrientation;
}

public static class Application {
    static string data;
    public static NetworkReachability internetReachability =>
        Environment.GetEnvironmentVariable("STANDIN_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    /// <summary>
    /// No browser is opened: the address is only recorded in Engine.OpenedUrls and logged.
    /// </summary>
    public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
    /// <summary>
    /// The application is not closed here: Quit only sets Engine.QuitRequested and logs, while
    /// Unity ends the player.
    /// </summary>
    public static void Quit() { Engine.QuitRequested = true; Debug.Log("Application.Quit"); }
    /// <summary>The game's src folder: the first folder up from the program holding src/Game.csproj.</summary>
    public static string dataPath {
        get {
            if (data != null) return data;
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) return data = Path.Combine(d.FullName, "src");
            return data = AppContext.BaseDirectory.TrimEnd('/', '\\');
        }
    }
}

public static class SystemInfo {
    public static string deviceUniqueIdentifier {
        // The value comes from STANDIN_DEVICE_ID or a fixed fallback, so every run and machine
        // without that variable shares one identifier.
        get { var id = Environment.GetEnvironmentVariable("STANDIN_DEVICE_ID"); return string.IsNullOrEmpty(id) ? "standin-device" : id; }
    }
}

public static class Resources {
    /// <summary>Textures only: the PNG files under dataPath/Resources/path.</summary>
    public static T[] LoadAll<T>(string path) where T : Object {
        var dir = Path.Combine(Application.dataPath, "Resources", path);
        if (!typeof(T).IsAssignableFrom(typeof(Texture2D)) || !Directory.Exists(dir)) return new T[0];
        return Directory.GetFiles(dir, "*.png", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
            .Select(f => (T)(Object)Texture2D.FromPng(f)).ToArray();
    }
    /// <summary>Every object, inactive ones too.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.objects.Cast<Object>().Concat(Engine.components).OfType<T>().ToArray();
}
}

// The game's using directives name these two namespaces, so each keeps one type.
namespace UnityEngine.SceneManagement {
public static class SceneManager { }
}

namespace UnityEngine.Serialization {
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public sealed class FormerlySerializedAsAttribute : Attribute { }
}
