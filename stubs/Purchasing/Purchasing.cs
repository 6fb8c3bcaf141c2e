// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises on a later frame and declines every payment unless a test asks it to pay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    /// <summary>Test switch and frame queue of the stand-in (not part of Unity IAP).</summary>
    public static class StoreStandIn
    {
        /// <summary>Tests only: the next purchase is paid (ProcessPurchase) instead of declined. Reset at boot.</summary>
        public static bool PayNextPurchase;

        // Store answers go to per-boot listeners, so a boot drops the ones still pending.
        static readonly NextFrame _next = new NextFrame(false);

        static StoreStandIn()
        {
            Engine.Booting += () => PayNextPurchase = false;
        }

        internal static void Later(Action action) => _next.Later(action);

        internal static void Print(string text) => Debug.Log("Store: " + text);
    }

    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    /// <summary>A product's id in each store: `new IDs { { id, storeName }, ... }`.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> _idByStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores) _idByStore[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _idByStore.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() => _instance;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored here, whereas in Unity IAP the module decides which
        /// store the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
            => new ConfigurationBuilder();

        /// <summary>
        /// Only the id is kept and the product type and store ids are dropped, whereas Unity IAP's
        /// ProductDefinition carries the type and the store-specific id taken from them.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; }

        public string id { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }

        public ProductDefinition definition { get; }
        /// <summary>
        /// Always true in this stub, unlike Unity IAP, where a product the store does not offer
        /// reports false.
        /// </summary>
        public bool availableToPurchase => true;
    }

    public class ProductCollection
    {
        readonly List<Product> _all;
        internal ProductCollection(IEnumerable<Product> all) { _all = all.ToList(); }

        public Product WithID(string id) => _all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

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

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers the listener on a later frame: OnInitialized with the configured products.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.Products.Select(d => new Product(d)).ToList();
            StoreStandIn.Print("initialising with " + products.Count + " products");
            StoreStandIn.Later(() =>
            {
                if (products.Count == 0)
                {
                    StoreStandIn.Print("initialisation failed: NoProductsAvailable");
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                StoreStandIn.Print("initialised");
                var store = new Store(listener, products);
                listener.OnInitialized(store, store);
            });
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;

            public Store(IStoreListener listener, List<Product> products)
            {
                _listener = listener;
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (product == null) throw new ArgumentNullException(nameof(product));
                var pay = StoreStandIn.PayNextPurchase;
                StoreStandIn.PayNextPurchase = false;
                StoreStandIn.Print("purchase of " + product.definition.id + " started");
                StoreStandIn.Later(() =>
                {
                    if (!pay)
                    {
                        StoreStandIn.Print("purchase of " + product.definition.id + " declined: PaymentDeclined");
                        _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    StoreStandIn.Print("purchase of " + product.definition.id + " paid");
                    var result = _listener.ProcessPurchase(new PurchaseEventArgs(product));
                    // The returned Pending or Complete is only printed, whereas Unity IAP keeps a
                    // Pending purchase open and delivers it again until the game confirms it.
                    StoreStandIn.Print("purchase of " + product.definition.id + " processed: " + result);
                });
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default;

            /// <summary>
            /// Reports success without replaying any purchase, while the App Store restore in Unity
            /// IAP calls ProcessPurchase again for each restored transaction.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                StoreStandIn.Print("restoring transactions: none");
                StoreStandIn.Later(() => callback(true));
            }
        }
    }
}
