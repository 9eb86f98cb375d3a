// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers on the next frame; unpaid unless a test sets UnityPurchasing.PaysPurchases.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public ProductMetadata(string price) { localizedPriceString = price; }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> _byId = new Dictionary<string, Product>();
        internal void Add(Product p) { _byId[p.definition.id] = p; }
        public Product WithID(string id) { Product p; return _byId.TryGetValue(id, out p) ? p : null; }
        public Product[] all { get { return new List<Product>(_byId.Values).ToArray(); } }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        public PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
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

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { Products.Add(new ProductDefinition(id, type)); return this; }
    }

    public static class UnityPurchasing
    {
        // Test hooks: whether the store takes the money, the price it reports, and what the account owns.
        public static bool PaysPurchases;
        public static string DefaultPrice = "0.99";
        public static readonly HashSet<string> OwnedProducts = new HashSet<string>();

        static UnityPurchasing()
        {
            EngineHost.OnReset(() => { PaysPurchases = false; OwnedProducts.Clear(); });
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener);
            foreach (var d in builder.Products)
                store.products.Add(new Product(d, new ProductMetadata(DefaultPrice)));
            // Every product gets DefaultPrice as its price text, and initialization always
            // succeeds. Unity IAP fetches localized prices from the store and can call
            // OnInitializeFailed instead.
            EngineHost.Post(() => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;
            public ProductCollection products { get; } = new ProductCollection();
            public Store(IStoreListener listener) { _listener = listener; }

            public void InitiatePurchase(string productId)
            {
                var p = products.WithID(productId);
                EngineHost.Post(() =>
                {
                    if (p == null) { _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
                    // No payment dialog is shown: with PaysPurchases false, every purchase fails
                    // as PaymentDeclined.
                    if (!PaysPurchases) { _listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined); return; }
                    if (p.definition.type == ProductType.NonConsumable) OwnedProducts.Add(productId);
                    // The returned PurchaseProcessingResult is ignored here, so a Pending answer
                    // is never delivered again, as Unity IAP would deliver it.
                    _listener.ProcessPurchase(new PurchaseEventArgs(p));
                });
            }

            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            /// <summary>
            /// Restoring works on any platform here and replays every owned non-consumable through
            /// ProcessPurchase, then always reports success.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                EngineHost.Post(() =>
                {
                    foreach (var p in products.all)
                        if (OwnedProducts.Contains(p.definition.id)) _listener.ProcessPurchase(new PurchaseEventArgs(p));
                    if (callback != null) callback(true);
                });
            }
        }
    }
}
