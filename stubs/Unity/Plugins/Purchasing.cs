// Stand-in for Unity IAP (UnityEngine.Purchasing and .Security) with a stand-in Google Play store:
// Initialize answers OnInitialized on a later frame with the registered products (stand-in
// prices 0.99, 1.99, ... USD). A purchase ANSWERS UNPAID (OnPurchaseFailed, PaymentDeclined) on a
// later frame, unless a test called StandInStore.PayNextPurchase(): then ProcessPurchase gets the
// product with a receipt that only CrossPlatformValidator of this process accepts. No keys exist;
// the Tangle classes hold no data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule Module = new();
        public static StandardPurchasingModule Instance() => Module;
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> _byStore = new();
        public void Add(string id, params string[] stores) { foreach (var s in stores) _byStore[s] = id; }
        internal string For(string store) => _byStore.TryGetValue(store, out var id) ? id : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _byStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new();

        /// <summary>
        /// The product type is dropped, so consumables, non-consumables and subscriptions behave
        /// alike in this stub; Unity IAP keeps it in ProductDefinition.type.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string sku = storeIDs?.For(GooglePlay.Name);
            products.Add(new ProductDefinition(id, string.IsNullOrEmpty(sku) ? id : sku));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(decimal price) { localizedPrice = price; localizedPriceString = "$" + price.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public decimal localizedPrice { get; }
        public string localizedPriceString { get; }
        public string isoCurrencyCode => "USD";
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub; in Unity IAP it depends on what the store reports for the
        /// product.
        /// </summary>
        public bool availableToPurchase => true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly List<Product> _all;
        internal ProductCollection(List<Product> all) => _all = all;
        /// <summary>
        /// Falls back to the store-specific id, unlike Unity IAP, where WithID matches only the
        /// product id and WithStoreSpecificID looks up the other.
        /// </summary>
        public Product WithID(string id) => _all.FirstOrDefault(p => p.definition.id == id) ?? _all.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.products.Select((d, i) => new Product(d, new ProductMetadata(i + 0.99m))).ToList();
            PluginLoop.Later(() =>
            {
                if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(new StandInStore(listener, new ProductCollection(products)), new StandInStore.Extensions());
            });
        }
    }

    // The stand-in store (Google Play). Only tests call PayNextPurchase.
    public sealed class StandInStore : IStoreController
    {
        static bool _payNext;
        readonly IStoreListener _listener;
        internal sealed class Extensions : IExtensionProvider { }

        internal StandInStore(IStoreListener listener, ProductCollection products) { _listener = listener; this.products = products; }

        // Test-only switch: the next purchase gets paid (once).
        public static void PayNextPurchase() => _payNext = true;

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            bool pay = _payNext;
            _payNext = false;
            PluginLoop.Later(() =>
            {
                if (!pay) { _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                string id = "GPA.standin-" + Guid.NewGuid().ToString("N");
                string token = "standin-token-" + Guid.NewGuid().ToString("N");
                string payload = JsonSerializer.Serialize(new { orderId = id, packageName = Application.bundleIdentifier, productId = product.definition.storeSpecificId, purchaseState = 0, purchaseToken = token });
                product.transactionID = id;
                product.receipt = JsonSerializer.Serialize(new { Store = GooglePlay.Name, TransactionID = id, Payload = payload });
                Security.CrossPlatformValidator.Issued.Add(product.receipt);
                // The returned Complete or Pending is ignored here; Unity IAP keeps a Pending
                // purchase open until ConfirmPendingPurchase is called.
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt { }
    public enum GooglePurchaseState { Purchased, Cancelled, Refunded }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        internal GooglePlayReceipt(string transactionID, string purchaseToken, GooglePurchaseState state)
        { this.transactionID = transactionID; this.purchaseToken = purchaseToken; purchaseState = state; }
        public string transactionID { get; }
        public string purchaseToken { get; }
        public GooglePurchaseState purchaseState { get; }
    }

    public class CrossPlatformValidator
    {
        internal static readonly HashSet<string> Issued = new();
        readonly string _bundleId;

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) => _bundleId = appBundleId;

        // Accepts only receipts the stand-in store issued in this process, for this app.
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            // This stub throws ArgumentException; Unity IAP's validator throws
            // IAPSecurityException and its subclasses, so handlers written for those do not catch
            // these.
            if (unityIAPReceipt == null || !Issued.Contains(unityIAPReceipt))
                throw new ArgumentException("Receipt was not issued by the stand-in store");
            var payload = JsonDocument.Parse(JsonDocument.Parse(unityIAPReceipt).RootElement.GetProperty("Payload").GetString()).RootElement;
            if (payload.GetProperty("packageName").GetString() != _bundleId)
                throw new ArgumentException("Receipt is for another app");
            return new IPurchaseReceipt[] { new GooglePlayReceipt(payload.GetProperty("orderId").GetString(),
                payload.GetProperty("purchaseToken").GetString(), (GooglePurchaseState)payload.GetProperty("purchaseState").GetInt32()) };
        }
    }

    // Placeholders for the classes the IAP obfuscator generates: no key data.
    public static class GooglePlayTangle { public static byte[] Data() => Array.Empty<byte>(); }
    public static class AppleTangle { public static byte[] Data() => Array.Empty<byte>(); }
}
