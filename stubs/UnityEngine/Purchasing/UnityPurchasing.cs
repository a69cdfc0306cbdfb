// Stand-in for UnityEngine.Purchasing, Unity IAP (Unity is not on this machine): plain and unpaid; as on a device with no store, Initialize calls the listener's OnInitializeFailed, so no purchase can succeed. Only a test's own calls open a test store (UnityPurchasing.TestOpenStore) and pay for a purchase (UnityPurchasing.TestCompletePurchase).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity's ProductType also has Subscription.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable
    }

    /// <summary>
    /// Unity's enum also has Pending. With Complete as the only value here, a purchase can't be
    /// left pending.
    /// </summary>
    public enum PurchaseProcessingResult
    {
        Complete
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

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        bool canMakePayments { get; }
    }

    public partial class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public ProductType type { get; }
    }

    public partial class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public partial class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }
    }

    public partial class ProductCollection
    {
        readonly List<Product> all;

        internal ProductCollection(IEnumerable<Product> products)
        {
            all = products.ToList();
        }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public partial class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public partial class StandardPurchasingModule
    {
        static readonly StandardPurchasingModule module = new StandardPurchasingModule();

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return module;
        }
    }

    public partial class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The module argument is ignored. Each call returns a new, empty builder.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule first)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }

        /// <summary>
        /// Whatever T is, this returns the test store's configuration. Its canMakePayments follows
        /// TestOpenStore and TestCloseStore. A T that Configuration doesn't implement throws
        /// InvalidCastException on the cast.
        /// </summary>
        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)new TestStore.Configuration();
        }
    }

    public static partial class UnityPurchasing
    {
        static TestStore openStore;
        static bool storeIsOpen;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (!storeIsOpen)
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }
            openStore = new TestStore(listener, builder.products);
            listener.OnInitialized(openStore, openStore);
        }

        public static void TestOpenStore()
        {
            storeIsOpen = true;
        }

        public static void TestCloseStore()
        {
            storeIsOpen = false;
            openStore = null;
        }

        public static PurchaseProcessingResult TestCompletePurchase(string productId)
        {
            if (openStore == null)
            {
                throw new InvalidOperationException("No test store was initialized: call UnityPurchasing.TestOpenStore() before the game initializes purchasing.");
            }
            return openStore.completePurchase(productId);
        }

        internal static bool canMakePayments
        {
            get { return storeIsOpen; }
        }
    }

    sealed class TestStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal sealed class Configuration : IAppleConfiguration
        {
            public bool canMakePayments
            {
                get { return UnityPurchasing.canMakePayments; }
            }
        }

        readonly IStoreListener listener;

        public TestStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            // Every product gets the same made-up metadata: price 0.99 in USD, its id as the title
            // and an empty description. It is also marked available to purchase.
            products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata
            {
                localizedPriceString = "0.99",
                localizedPrice = 0.99m,
                isoCurrencyCode = "USD",
                localizedTitle = d.id,
                localizedDescription = ""
            }) { availableToPurchase = true }));
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (!UnityPurchasing.canMakePayments)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            Debug.Log("[UnityPurchasing] Test store: purchase of " + product.definition.id + " waits for the test to pay (UnityPurchasing.TestCompletePurchase)");
        }

        /// <summary>
        /// Like Configure, this returns the test store itself for any T. Only IAppleExtensions is
        /// implemented.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        /// <summary>
        /// This reports success at once and replays no earlier purchases. Unity's Apple restore
        /// sends each restored purchase back through ProcessPurchase before the callback.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }

        public PurchaseProcessingResult completePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                throw new ArgumentException("The test store has no product " + productId);
            }
            product.transactionID = Guid.NewGuid().ToString();
            var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", "{}" }, { "signature", "" } }, options);
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "TestStore" }, { "TransactionID", product.transactionID }, { "Payload", payload } }, options);
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
