// Stand-in for the Unity engine's web requests (UnityEngine.Networking, over HttpClient) and JsonUtility (over System.Text.Json); not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
public static class JsonUtility {
    static readonly JsonSerializerOptions options = Make(false), pretty = Make(true);

    // Public fields only; a class with no parameterless constructor is still made (without its field initializers).
    static JsonSerializerOptions Make(bool indented) {
        var resolver = new DefaultJsonTypeInfoResolver();
        resolver.Modifiers.Add(ti => {
            if (ti.Kind != JsonTypeInfoKind.Object) return;
            for (int i = ti.Properties.Count - 1; i >= 0; i--)
                if (ti.Properties[i].AttributeProvider is not FieldInfo f || f.IsNotSerialized) ti.Properties.RemoveAt(i);
            var t = ti.Type;
            if (ti.CreateObject == null && t.IsClass && !t.IsAbstract) ti.CreateObject = () => RuntimeHelpers.GetUninitializedObject(t);
        });
        return new JsonSerializerOptions {
            IncludeFields = true, TypeInfoResolver = resolver, WriteIndented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };
    }

    public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, options);
    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
}
}

namespace UnityEngine.Networking {
public class DownloadHandler : IDisposable {
    internal byte[] bytes;
    public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
    public void Dispose() { }
}
public sealed class DownloadHandlerBuffer : DownloadHandler { }
public class UploadHandler : IDisposable {
    internal byte[] bytes;
    public string contentType { get; } = "application/octet-stream";
    public void Dispose() { }
}
public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }

public sealed class UnityWebRequestAsyncOperation : AsyncOperation {
    internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    public UnityWebRequest webRequest { get; }
    internal override bool IsDone() => webRequest.isDone;
    internal override bool Ready() { webRequest.Finish(); return true; }
}

public class UnityWebRequest : IDisposable {
    public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
    static readonly HttpClient client = new() { Timeout = Timeout.InfiniteTimeSpan };
    readonly Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
    Task<(long code, string reason, Version version, byte[] body, string failure)> task;

    public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
    public static UnityWebRequest Get(string uri) => new(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
    public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

    public string url { get; set; }
    public string method { get; set; } = "GET";
    /// <summary>Seconds; 0 means the stand-in's default of 30.</summary>
    public int timeout { get; set; }
    public UploadHandler uploadHandler { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public string error { get; private set; }
    public Result result { get; private set; }
    public bool isNetworkError => result == Result.ConnectionError;
    public bool isHttpError => result == Result.ProtocolError;
    public bool isDone { get { if (task != null && task.IsCompleted) Finish(); return task != null && result != Result.InProgress; } }
    public void SetRequestHeader(string name, string value) => headers[name] = value;

    /// <summary>STANDIN_HOSTS (host=http://127.0.0.1:5080,...) sends a named host's requests elsewhere; path and query stay.</summary>
    static Uri Rewrite(Uri uri) {
        foreach (var entry in (Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)) {
            int eq = entry.IndexOf('=');
            if (eq <= 0 || !string.Equals(entry[..eq].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
            var to = new Uri(entry[(eq + 1)..].Trim());
            // Unity sends every request to its URL as written; here the first STANDIN_HOSTS entry
            // whose name matches the host swaps in its scheme, host and port, and an entry without
            // a name before = is skipped.
            return new UriBuilder(uri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
        }
        return uri;
    }

    public UnityWebRequestAsyncOperation SendWebRequest() {
        if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
        result = Result.InProgress;
        var msg = new HttpRequestMessage(new HttpMethod(method), Rewrite(new Uri(url)));
        if (uploadHandler != null) {
            msg.Content = new ByteArrayContent(uploadHandler.bytes ?? Array.Empty<byte>());
            msg.Content.Headers.TryAddWithoutValidation("Content-Type", headers.TryGetValue("Content-Type", out var ct) ? ct : uploadHandler.contentType);
        }
        foreach (var h in headers.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
            msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
        // Unity treats a timeout of 0 as no limit; this stub waits at most 30 s, and running out
        // gives ConnectionError with the error Request timeout.
        int seconds = timeout > 0 ? timeout : 30;
        task = Task.Run(async () => {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            try {
                using var resp = await client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                var body = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                return ((long)resp.StatusCode, resp.ReasonPhrase, resp.Version, body, (string)null);
            } catch (OperationCanceledException) {
                return (0L, null, null, null, "Request timeout");
            } catch (Exception e) {
                return (0L, null, null, null, e.Message);
            }
        });
        return new UnityWebRequestAsyncOperation(this);
    }

    /// <summary>Waits for the reply (the request's own timeout bounds it) and takes it in.</summary>
    internal void Finish() {
        if (task == null || result != Result.InProgress) return;
        var r = task.GetAwaiter().GetResult();
        if (downloadHandler != null) downloadHandler.bytes = r.body;
        if (r.failure != null) { result = Result.ConnectionError; error = r.failure; }
        else if (r.code >= 400) { result = Result.ProtocolError; error = "HTTP/" + r.version.Major + "." + r.version.Minor + " " + r.code + " " + r.reason; }
        else result = Result.Success;
    }

    public void Dispose() { }
}
}
