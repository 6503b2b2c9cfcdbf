// Stand-in for the SDKs the game names: Unity Analytics, Unity IAP (a store stand-in), the Facebook SDK (a sign-in stand-in),
// the Android sensor plug-in and MonsterLove's StateMapping; not the SDKs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityStandIn;

namespace UnityEngine.Analytics {
public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
public static class Analytics {
    /// <summary>Writes the event and its values to the log.</summary>
    public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData = null) {
        // Nothing is sent to any service and the result is always Ok; Unity Analytics can also
        // report disabled, limit or invalid-data results.
        Debug.Log("Analytics: " + customEventName + " {" + string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(kv => kv.Key + "=" + kv.Value)) + "}");
        return AnalyticsResult.Ok;
    }
}
}

namespace UnityEngine.Purchasing {
public enum ProductType { Consumable, NonConsumable, Subscription }
public enum PurchaseProcessingResult { Complete, Pending }
public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

public interface IPurchasingModule { }
public interface IExtensionProvider { }
public interface IStoreListener {
    void OnInitializeFailed(InitializationFailureReason error);
    PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    void OnInitialized(IStoreController controller, IExtensionProvider extensions);
}
public interface IStoreController {
    ProductCollection products { get; }
    void InitiatePurchase(string productId);
}

public sealed class StandardPurchasingModule : IPurchasingModule { public static StandardPurchasingModule Instance() => new(); }
public sealed class ConfigurationBuilder {
    internal readonly List<ProductDefinition> definitions = new();
    /// <summary>
    /// The purchasing modules passed in are never read.
    /// </summary>
    public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new();
    public ConfigurationBuilder AddProduct(string id, ProductType type) { definitions.Add(new ProductDefinition(id, type)); return this; }
}
public sealed class ProductDefinition {
    /// <summary>
    /// The product type is dropped; Unity IAP's ProductDefinition keeps it in its type field.
    /// </summary>
    public ProductDefinition(string id, ProductType type) { this.id = id; }
    public readonly string id;
}
public sealed class ProductMetadata { public string localizedTitle, localizedPriceString; }
public sealed class Product {
    internal Product(ProductDefinition definition, ProductMetadata metadata, bool available) { this.definition = definition; this.metadata = metadata; availableToPurchase = available; }
    public readonly ProductDefinition definition;
    public readonly ProductMetadata metadata;
    public readonly bool availableToPurchase;
    public string receipt { get; internal set; }
    public string transactionID { get; internal set; }
}
public sealed class ProductCollection {
    internal ProductCollection(Product[] all) { this.all = all; }
    public readonly Product[] all;
    public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
}
public sealed class PurchaseEventArgs {
    internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    public readonly Product purchasedProduct;
}

public static class UnityPurchasing {
    /// <summary>On the next frame: OnInitialized with the builder's products that the catalogue lists, or OnInitializeFailed when it lists none.</summary>
    public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
        var catalogue = StandInStore.Catalogue();
        var products = builder.definitions.Where(d => catalogue.ContainsKey(d.id)).Select(d => new Product(d, catalogue[d.id], true)).ToArray();
        StandInStore.Answer(listener, () => {
            if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(new StandInStore.Controller(listener, new ProductCollection(products)), new StandInStore.Extensions());
        });
    }
}

/// <summary>The store stand-in: products from store-catalogue.json; every purchase is declined unless a test approved the next one.</summary>
public static class StandInStore {
    static bool approved;
    public static void ApproveNextPurchase() => approved = true;
    public static void Reset() => approved = false;

    internal static Dictionary<string, ProductMetadata> Catalogue() {
        var file = new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(StandInStore).Assembly.Location) ?? "" }
            .Select(d => Path.Combine(d, "store-catalogue.json")).FirstOrDefault(File.Exists);
        var result = new Dictionary<string, ProductMetadata>();
        if (file == null) { Debug.LogWarning("Store: store-catalogue.json not found"); return result; }
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        foreach (var p in doc.RootElement.GetProperty("products").EnumerateArray()) {
            string title = p.GetProperty("title").GetString();
            result[p.GetProperty("id").GetString()] = new ProductMetadata { localizedTitle = title, localizedPriceString = p.GetProperty("price").GetString() };
        }
        return result;
    }

    internal static void Answer(IStoreListener listener, Action act) => Engine.Post(() => { if (listener is not Object o || o) act(); });

    internal sealed class Extensions : IExtensionProvider { }
    internal sealed class Controller : IStoreController {
        readonly IStoreListener listener;
        internal Controller(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
        public ProductCollection products { get; }
        public void InitiatePurchase(string productId) =>
            InitiatePurchase(products.WithID(productId) ?? new Product(new ProductDefinition(productId, ProductType.Consumable), new ProductMetadata(), false));
        public void InitiatePurchase(Product product) => Answer(listener, () => {
            if (product == null || !product.availableToPurchase) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
            if (!approved) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
            approved = false;
            product.transactionID = Guid.NewGuid().ToString();
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID
                + "\",\"Payload\":\"{\\\"productId\\\":\\\"" + product.definition.id + "\\\"}\"}";
            // The value ProcessPurchase returns is ignored, so Pending acts like Complete; Unity
            // IAP keeps a pending purchase open until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        });
    }
}
}

namespace Facebook.Unity {
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate<T>(T result) where T : IResult;

public interface IResult {
    string Error { get; }
    string RawResult { get; }
    bool Cancelled { get; }
}
public interface ILoginResult : IResult { }

public class AccessToken {
    internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
    public static AccessToken CurrentAccessToken { get; internal set; }
    public string TokenString { get; }
    public string UserId { get; }
    public override string ToString() => "{\"user_id\":\"" + UserId + "\",\"access_token\":\"" + TokenString + "\"}";
}

/// <summary>The sign-in stand-in: the login dialog signs in STANDIN_FACEBOOK_USER (Cancelled when empty); the token is kept in a file until LogOut.</summary>
public static class FB {
    sealed record LoginResult(string Error, string RawResult, bool Cancelled) : ILoginResult;
    static string TokenFile => Path.Combine(Path.GetTempPath(), "standin-facebook-token.txt");
    public static bool IsInitialized { get; private set; }
    public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

    /// <summary>
    /// The onHideUnity and authResponse arguments are never used, and onInitComplete runs at once
    /// within this call.
    /// </summary>
    public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
        IsInitialized = true;
        if (AccessToken.CurrentAccessToken == null && File.Exists(TokenFile)) {
            var lines = File.ReadAllLines(TokenFile);
            if (lines.Length >= 2 && lines[0] != "") AccessToken.CurrentAccessToken = new AccessToken(lines[1], lines[0]);
        }
        onInitComplete?.Invoke();
    }

    public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
        string user = Environment.GetEnvironmentVariable("STANDIN_FACEBOOK_USER");
        LoginResult result;
        if (string.IsNullOrEmpty(user)) {
            result = new LoginResult(null, "{\"cancelled\":true}", true);
        } else {
            var token = AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), user);
            File.WriteAllLines(TokenFile, new[] { user, token.TokenString });
            result = new LoginResult(null, JsonSerializer.Serialize(new Dictionary<string, string> {
                ["user_id"] = user, ["access_token"] = token.TokenString, ["granted_permissions"] = string.Join(",", permissions ?? Array.Empty<string>()) }), false);
        }
        callback?.Invoke(result);
    }

    public static void LogOut() {
        AccessToken.CurrentAccessToken = null;
        if (File.Exists(TokenFile)) File.Delete(TokenFile);
    }
}
}

namespace MonsterLove.StateMachine {
public class StateMapping { }
}

/// <summary>The Android sensor plug-in: activating records the sensor.</summary>
public static class Sensor {
    public enum Type { Accelerometer = 1, MagneticField, Orientation, Gyroscope, Light, Pressure, Temperature, Proximity, Gravity, LinearAcceleration, RotationVector }
    public enum Delay { Fastest, Game, UI, Normal }
    static readonly HashSet<Type> active = new();
    public static bool Activate(Type type, Delay delay) => active.Add(type) || true;
    public static bool IsActive(Type type) => active.Contains(type);
    internal static void Reset() => active.Clear();
}

public static class SensorHelper {
    public static void ActivateRotation() => Sensor.Activate(Sensor.Type.RotationVector, Sensor.Delay.Game);
    /// <summary>The rotation of the compass heading (Input.compass) about the vertical axis.</summary>
    public static Quaternion MagneticField() => Quaternion.Euler(0, Input.compass.magneticHeading, 0);
}

public class FloatFilter {
    public FloatFilter(int bufferSize) { }
}
public class AngleFilter : FloatFilter {
    public AngleFilter(int bufferSize) : base(bufferSize) { }
}
