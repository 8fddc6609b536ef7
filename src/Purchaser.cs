using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Store references are static, so they outlive this component. Start skips initialisation once
/// another instance has set them.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Shared by every Purchaser. Only OnInitialized sets them, and nothing clears them.
	/// </summary>
	private static IStoreController m_StoreController; // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	//  https://docs.unity3d.com/ScriptReference/Purchasing.ProductType.html
	//  Consumable = 0,       // Consumables can be sold multiple times and are used up through gameplay.
	//  NonConsumable = 1,    // NonConsumables are items that can be sold only once and can't be used up.
	//  Subscription = 2      // Subscriptions are intended to be sold for a particular period of time before expiring.

	public static string kProductID500Buy = "500_buy_ios";
	public static string kProductID1KBuy = "1k_buy_ios";
	public static string kProductID2KBuy = "2k_buy_ios";
	public static string kProductID5KBuy = "5k_buy_ios";
	public static string kProductID10KBuy = "10k_buy_ios";

	public static string kProductID5Gift = "5_gift_ios";
	public static string kProductID18Gift = "18_gift_ios";
	public static string kProductID26Gift = "26_gift_ios";
	public static string kProductID52Gift = "52_gift_ios";


	void Start()
    {
		// If we haven't set up the Unity Purchasing reference
		if (m_StoreController == null)
		{
			// Begin to configure our connection to Purchasing
			InitializePurchasing();
		}
	}
	

	/// <summary>
	/// Becomes a no-op only after OnInitialized has stored both references. Until then each call
	/// starts another initialisation.
	/// </summary>
	public void InitializePurchasing()
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized())
		{
			// ... we are done here.
			return;
		}

		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		// Add a product to sell / restore by way of its identifier, associating the general identifier
		// with its store-specific identifiers.
		builder.AddProduct(kProductID500Buy, ProductType.Consumable);
		builder.AddProduct(kProductID1KBuy, ProductType.Consumable);
		builder.AddProduct(kProductID2KBuy, ProductType.Consumable);
		builder.AddProduct(kProductID5KBuy, ProductType.Consumable);
		builder.AddProduct(kProductID10KBuy, ProductType.Consumable);
		builder.AddProduct(kProductID5Gift, ProductType.Consumable);
		builder.AddProduct(kProductID18Gift, ProductType.Consumable);
		builder.AddProduct(kProductID26Gift, ProductType.Consumable);
		builder.AddProduct(kProductID52Gift, ProductType.Consumable);


		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}


	private bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void Buy500() {
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID500Buy);
	}
	
	public void Buy1K() {
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID1KBuy);
	}

	public void Buy2K() {
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID2KBuy);
	}

	public void Buy5K() {
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID5KBuy);
	}

	public void Buy10K()
	{
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID10KBuy);
	}

	public void Gift5()
	{
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID5Gift);
	}

	public void Gift18()
	{
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID18Gift);
	}

	public void Gift26()
	{
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID26Gift);
	}

	public void Gift52()
	{
		// Buy the consumable product using its general identifier. Expect a response either
		// through ProcessPurchase or OnPurchaseFailed asynchronously.
		BuyProductID(kProductID52Gift);
	}


	void BuyProductID(string productId)
	{
		// If Purchasing has been initialized ...
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = m_StoreController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				m_StoreController.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
			// retrying initiailization.
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}


	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 	Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		}
		// Otherwise ...
		else
		{
			// ... we are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}


	//  
	// --- IStoreListener
	//

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		Debug.Log("OnInitialized: PASS");

		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}

	/// <summary>
	/// Overload that also carries a message. The message is dropped and only the reason is logged.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error, string message)
	{
		OnInitializeFailed(error);
	}

	/// <summary>
	/// Coins are credited by adding to Session.player.Money. Every branch, including unknown
	/// products, returns Complete, so the store will not redeliver any purchase.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		if (String.Equals(args.purchasedProduct.definition.id, kProductID500Buy, StringComparison.Ordinal))
		{
			// The consumable item has been successfully purchased, add 500 coins to the player's money.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			Session.player.Money += 500;
		}
		else if (String.Equals(args.purchasedProduct.definition.id, kProductID1KBuy, StringComparison.Ordinal))
		{
			// The consumable item has been successfully purchased, add 1000 coins to the player's money.
			Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			Session.player.Money += 1000;
		}
        else if (String.Equals(args.purchasedProduct.definition.id, kProductID2KBuy, StringComparison.Ordinal))
        {
            // The consumable item has been successfully purchased, add 2000 coins to the player's money.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			Session.player.Money += 2000;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductID5KBuy, StringComparison.Ordinal))
        {
            // The consumable item has been successfully purchased, add 5000 coins to the player's money.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            Session.player.Money += 5000;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductID10KBuy, StringComparison.Ordinal))
        {
            // The consumable item has been successfully purchased, add 10000 coins to the player's money.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            Session.player.Money += 10000;
        }
        else if (args.purchasedProduct.definition.id.IndexOf("GIFT", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // A gift has been successfully purchased.
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
		// Or ... an unknown product has been purchased by this user.
		else
		{
			// Unknown products are only logged, and they still fall through to Complete below.
			Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}

		// Return a flag indicating whether this product has completely been received, or if the application needs 
		// to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
		// saving purchased products to the cloud, and when that save is delayed. 
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		// A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
		// this reason with the user to guide their troubleshooting actions.
		Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}
}
