// Stand-in for Unity IAP (UnityEngine.Purchasing; engine host, not Unity's code): a store with no payment service, so nothing is ever paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }

    public enum PurchaseProcessingResult { Complete }

    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, SignatureInvalid, Unknown }

    public enum InitializationFailureReason { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    // Store-side data: only a test's own call sets a receipt or a price.
    public static class FakeStore
    {
        private static readonly HashSet<string> Receipts = new HashSet<string>();

        public static string LocalizedPrice = "";

        public static void SetReceipt(string productId) { Receipts.Add(productId); }

        public static bool HasReceipt(string productId) => productId != null && Receipts.Contains(productId);

        public static void Reset()
        {
            Receipts.Clear();
            LocalizedPrice = "";
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }

        public ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString => FakeStore.LocalizedPrice;
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool hasReceipt => FakeStore.HasReceipt(definition.id);
        public string receipt => hasReceipt ? "{\"Store\":\"FakeStore\",\"TransactionID\":\"" + definition.id + "\",\"Payload\":\"\"}" : null;

        public Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ProductCollection
    {
        private readonly List<Product> _products;

        public ProductCollection(List<Product> products) { _products = products; }

        public Product WithID(string id) => _products.Find(p => p.definition.id == id);

        public Product WithStoreSpecificID(string id) => _products.Find(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        /// <summary>
        /// This is never assigned here, so it is always null, unlike Unity IAP, where it holds the
        /// bought product.
        /// </summary>
        public Product purchasedProduct { get; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => Module;
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, id));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(builder.Products.ConvertAll(d => new Product(d)));
            // The listener is told at once, inside this call, and never of a failure, unlike Unity
            // IAP, which initializes asynchronously and can report a failure instead.
            listener.OnInitialized(store, store);
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public ProductCollection products { get; }

            public Store(List<Product> list) { products = new ProductCollection(list); }

            public T GetExtension<T>() => this is T extension ? extension : default;

            // The restore itself succeeds; any receipt the store holds is then visible on the products.
            public void RestoreTransactions(Action<bool> callback) { callback?.Invoke(true); }
        }
    }
}
