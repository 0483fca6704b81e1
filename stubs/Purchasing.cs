// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service (it can't be had here). Its
// store answers unpaid: purchases are declined and restores fail, unless FakeStore.Paid is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, Subscription }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum PurchaseProcessingResult { Complete }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            // The module argument is ignored here; in Unity IAP it decides which store the builder
            // configures.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Any(d => d.id == id)) definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }

        public ProductMetadata(decimal localizedPrice, string localizedPriceString)
        {
            this.localizedPrice = localizedPrice;
            this.localizedPriceString = localizedPriceString;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product is purchasable here, while in Unity IAP the store reports availability
            // per product.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] all) { this.all = all; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    // The stand-in store's switch: false (declined) unless a test sets it.
    public static class FakeStore
    {
        public static bool Paid;

        static FakeStore()
        {
            EngineHost.OnReset += () => Paid = false;
        }
    }

    public static class UnityPurchasing
    {
        // The store's catalogue prices every product at $0.99; initialising succeeds at once.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.definitions.Select(d => new Product(d, new ProductMetadata(0.99m, "$0.99"))).ToArray();
            Debug.Log("[Store] Initialized with " + products.Length + " products");
            var store = new Store(listener, new ProductCollection(products));
            // OnInitialized runs before Initialize returns, whereas Unity IAP answers later,
            // asynchronously.
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!FakeStore.Paid)
                {
                    Debug.Log("[Store] Purchase " + product.definition.id + ": payment declined");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                Debug.Log("[Store] Purchase " + product.definition.id + ": paid " + product.metadata.localizedPriceString);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            // Paid: every product but the consumables comes back through ProcessPurchase.
            public void RestoreTransactions(Action<bool> callback)
            {
                if (!FakeStore.Paid)
                {
                    Debug.Log("[Store] Restore: failed");
                    callback(false);
                    return;
                }
                foreach (var product in products.all.Where(p => p.definition.type != ProductType.Consumable))
                {
                    Debug.Log("[Store] Restore " + product.definition.id);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                callback(true);
            }
        }
    }
}
