// Stand-in for the store library (UnityEngine.Purchasing): ConfigurationBuilder, StandardPurchasingModule,
// UnityPurchasing and the listener/controller/extension interfaces. No store is reachable here:
// initialisation answers OnInitialized a frame later with every product unpaid, and every purchase
// answers OnPurchaseFailed a frame later. StoreStandIn.MarkPaidForTest is for tests only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule
    {
        /// <summary>
        /// This returns a new module on every call, whereas the store library hands back one shared
        /// instance.
        /// </summary>
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored here, whereas the store library takes its store setup
        /// from the module it is given.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreStandIn.Initialize(listener, builder);
        }
    }

    /// <summary>The store as seen from here: it answers unpaid. Not part of the store library.</summary>
    public static class StoreStandIn
    {
        private static Controller controller;
        private static bool initialized;
        private static readonly HashSet<string> paid = new HashSet<string>();

        /// <summary>
        /// For tests only (the game never calls it): marks the product paid and, once the store has
        /// initialised, hands it to the listener's ProcessPurchase as the store does after a purchase.
        /// </summary>
        public static void MarkPaidForTest(string productId)
        {
            paid.Add(productId);
            Product product = controller != null ? controller.products.WithID(productId) : null;
            if (product == null)
            {
                return;
            }
            SetPaid(product);
            if (initialized)
            {
                controller.storeListener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }

        internal static void Initialize(IStoreListener storeListener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                var product = new Product(definition) { availableToPurchase = true };
                if (paid.Contains(definition.id))
                {
                    SetPaid(product);
                }
                products.Add(product);
            }
            var created = new Controller(new ProductCollection(products), storeListener);
            controller = created;
            initialized = false;
            EngineHost.RunNextFrame(() =>
            {
                initialized = true;
                storeListener.OnInitialized(created, created);
            });
        }

        internal static void Reset()
        {
            controller = null;
            initialized = false;
            paid.Clear();
        }

        private static void SetPaid(Product product)
        {
            product.hasReceipt = true;
            product.receipt = "test receipt";
            product.transactionID = "test-" + product.definition.id;
        }

        private class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public readonly IStoreListener storeListener;

            public ProductCollection products { get; private set; }

            public Controller(ProductCollection products, IStoreListener storeListener)
            {
                this.products = products;
                this.storeListener = storeListener;
            }

            public void InitiatePurchase(Product product)
            {
                // This always fails with PurchasingUnavailable. No purchase flow starts, so a
                // purchase never reaches ProcessPurchase from here.
                EngineHost.RunNextFrame(() => storeListener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
            }

            /// <summary>
            /// The body is empty. The store library would finish the pending transaction with the
            /// store, but nothing is recorded here.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }

            public T GetExtension<T>()
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // This always reports false to the callback, whereas the Apple extension reports
                // whether the restore succeeded.
                EngineHost.RunNextFrame(() => callback(false));
            }
        }
    }
}
