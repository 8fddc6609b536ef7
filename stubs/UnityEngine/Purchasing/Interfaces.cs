// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: a plain stand-in that answers unpaid.
// The listener, controller and extension interfaces the game implements or calls, and the answer enums.
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>What the store calls back: initialised or not, a purchase paid (ProcessPurchase) or failed.</summary>
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        void OnInitializeFailed(InitializationFailureReason error, string message);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    /// <summary>The initialised store: its products, and buying one.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    /// <summary>Hands out a store-specific subsystem.</summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>A store-specific subsystem.</summary>
    public interface IStoreExtension
    {
    }

    /// <summary>Apple's store subsystem: restoring earlier purchases.</summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>A suite of stores given to ConfigurationBuilder.Instance.</summary>
    public interface IPurchasingModule
    {
    }

    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2
    }
}
