// Stand-in for Unity IAP (UnityEngine.Purchasing, .Extension): a billing stand-in that initialises on
// the next frame with every configured product available and no receipt; every purchase fails
// (PaymentDeclined) unless a test has called TestStore.PayNextPurchase(), then the next purchase is
// paid and handed to ProcessPurchase with a receipt issued by the test store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class GooglePlay { public const string Name = "GooglePlay"; }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public FakeStoreUIMode useFakeStoreUIMode { get; set; }
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public interface IStoreConfiguration { }
    public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) ids[s] = id; }
        internal string For(string store) => ids.TryGetValue(store, out var id) ? id : null;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConfigurationBuilder
    {
        sealed class GoogleConfig : IGooglePlayConfiguration { public void SetPublicKey(string key) { } }

        readonly GoogleConfig google = new GoogleConfig();
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The purchasing modules are ignored in this stub.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        /// <summary>
        /// Asking for any configuration type other than IGooglePlayConfiguration or
        /// IStoreConfiguration fails the cast with InvalidCastException here.
        /// </summary>
        public T Configure<T>() where T : IStoreConfiguration => (T)(object)google;

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveAll(p => p.id == id);
            // The store-specific id always comes from the GooglePlay entry, or is the product id
            // if there is none, whatever store the app runs on; Unity IAP uses the entry of the
            // active store.
            products.Add(new ProductDefinition(id, storeIDs?.For(GooglePlay.Name) ?? id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public bool availableToPurchase { get; } = true;
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
        internal Product(ProductDefinition d) { definition = d; }
        public override string ToString() => definition.id;
    }

    public class ProductCollection
    {
        readonly List<Product> all;
        internal ProductCollection(List<Product> all) { this.all = all; }
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new TestStore(listener, builder.products.ConvertAll(d => new Product(d)));
            int g = TestStore.generation;
            Action h = null;
            h = () =>
            {
                Player.TweenUpdate -= h;
                // If Player.Reset ran before this frame, the listener hears nothing, and this stub
                // never calls OnInitializeFailed.
                if (g == TestStore.generation) listener.OnInitialized(store, store);
            };
            Player.TweenUpdate += h;
        }
    }

    public sealed class TestStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        static bool payNext;
        static int transactions;
        internal static int generation;

        static TestStore()
        {
            Player.OnReset += () => { payNext = false; generation++; };
        }

        // For tests only: the next purchase is paid instead of declined.
        public static void PayNextPurchase() => payNext = true;

        readonly IStoreListener listener;
        public ProductCollection products { get; }

        internal TestStore(IStoreListener listener, List<Product> all)
        {
            this.listener = listener;
            products = new ProductCollection(all);
        }

        public void InitiatePurchase(Product product)
        {
            if (!payNext)
            {
                Debug.Log("Purchase failed: " + product.definition.id);
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            payNext = false;
            string tx = "test-" + ++transactions;
            string payload = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "productId", product.definition.storeSpecificId },
                { "packageName", Application.bundleIdentifier },
                { "purchaseToken", tx }
            });
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", "TestStore" }, { "TransactionID", tx }, { "Payload", payload }
            });
            Debug.Log("Purchase paid (test store): " + product.definition.id);
            // The returned PurchaseProcessingResult is ignored, so Pending counts as Complete;
            // Unity IAP keeps a pending purchase and delivers it again later.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;

        /// <summary>
        /// Reports success at once and replays no purchase; on Apple, Unity IAP calls
        /// ProcessPurchase again for each restored purchase.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) => callback?.Invoke(true);

        /// <summary>
        /// The callback is dropped and never called.
        /// </summary>
        public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
    }
}
