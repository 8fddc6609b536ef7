// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: a plain stand-in that answers unpaid.
// Initialize answers OnInitialized on the game loop with the products the builder lists. Every purchase fails
// as unpaid (PaymentDeclined); only a test's own call to UnityPurchasing.PayNextPurchaseForTests() makes the
// next one pay, and then ProcessPurchase gets that product. No start, setting or date makes it pay.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        private static bool payNext;

        /// <summary>The purchase waiting for the store's answer; one at a time, as a store allows.</summary>
        internal static Product inFlight;

        /// <summary>Starts the store; the listener hears OnInitialized (or OnInitializeFailed) in the next frame.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            var definitions = new List<ProductDefinition>(builder.products);
            EngineHost.Post(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable, "No product was asked for.");
                    return;
                }
                var controller = new StoreController(listener, definitions);
                listener.OnInitialized(controller, controller.extensions);
            });
        }

        /// <summary>TEST HOOK ONLY: makes the next purchase pay. Only a test calls this; no game, stand-in, start or
        /// setting does.</summary>
        public static void PayNextPurchaseForTests()
        {
            payNext = true;
        }

        /// <summary>Whether the purchase now starting pays; uses the arming up.</summary>
        internal static bool TakePayment()
        {
            bool pays = payNext;
            payNext = false;
            return pays;
        }

        internal static void ResetForTests()
        {
            payNext = false;
            inFlight = null;
        }
    }

    /// <summary>The builder of the store's configuration: the products to sell.</summary>
    public class ConfigurationBuilder
    {
        internal readonly List<IPurchasingModule> modules = new List<IPurchasingModule>();
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            var builder = new ConfigurationBuilder();
            builder.modules.Add(first);
            if (rest != null) builder.modules.AddRange(rest);
            return builder;
        }

        /// <summary>Adds a product (its store id is the same id); adding an id again replaces it.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("A product needs an id.", nameof(id));
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, id, type));
            return this;
        }
    }

    /// <summary>Unity's standard suite of stores.</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance() => instance;
    }

    /// <summary>The initialised store: answers each purchase unpaid unless a test armed it to pay.</summary>
    internal sealed class StoreController : IStoreController
    {
        private readonly IStoreListener listener;
        private readonly List<Product> owned = new List<Product>();

        internal readonly ExtensionProvider extensions;

        internal StoreController(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection(definitions.ConvertAll(d => new Product(d, true)));
            extensions = new ExtensionProvider(new AppleExtensions(this));
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            if (product == null) throw new ArgumentNullException(nameof(product));
            if (!products.all.Contains(product) || !product.availableToPurchase)
            {
                EngineHost.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            if (UnityPurchasing.inFlight != null)
            {
                EngineHost.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            UnityPurchasing.inFlight = product;
            bool pays = UnityPurchasing.TakePayment();
            EngineHost.Post(() =>
            {
                UnityPurchasing.inFlight = null;
                if (!pays)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                if (product.definition.type != ProductType.Consumable) owned.Add(product);
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        /// <summary>Restores what a store restores: paid non-consumables and subscriptions, never consumables.</summary>
        internal void Restore(Action<bool> callback)
        {
            var restored = new List<Product>(owned);
            EngineHost.Post(() =>
            {
                foreach (Product product in restored) listener.ProcessPurchase(new PurchaseEventArgs(product));
                callback?.Invoke(true);
            });
        }
    }

    internal sealed class ExtensionProvider : IExtensionProvider
    {
        private readonly IStoreExtension[] extensions;

        internal ExtensionProvider(params IStoreExtension[] extensions)
        {
            this.extensions = extensions;
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            foreach (IStoreExtension extension in extensions)
            {
                if (extension is T found) return found;
            }
            return default;
        }
    }

    internal sealed class AppleExtensions : IAppleExtensions
    {
        private readonly StoreController store;

        internal AppleExtensions(StoreController store)
        {
            this.store = store;
        }

        public void RestoreTransactions(Action<bool> callback) => store.Restore(callback);
    }
}
