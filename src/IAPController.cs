/*
 * Wraps Unity IAP for a single non-consumable full-version product. Init creates the shared
 * instance, whose constructor registers the product and calls UnityPurchasing.Initialize. The
 * store answers through OnInitialized, which stores the controller and extension provider, or
 * through OnInitializeFailed, which schedules another attempt. Purchase outcomes reach callers
 * through the onProductPurchased listener. It gets true from ProcessPurchase, and false from
 * OnPurchaseFailed or from a purchase attempted before initialization.
 */
using UnityEngine;
using System;
using UnityEngine.Purchasing;

public class IAPController : IStoreListener
{

    /// <summary>
    /// Static, so a store that has finished initializing stays usable after Init builds a new
    /// instance; IsInitialized requires both this and the extension provider.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    private System.Action<bool> onProductPurchased;

    const string FULL_VERSION_RPODUCT = "full_version_product";

    #region Accssiors
    public static IAPController instance { get; private set; }

    public bool isFullVersionPurchased
    {
        get
        {
            // False until the store has initialized; after that, it reflects whether the store
            // reports a receipt for the product.
            return m_StoreController != null ? m_StoreController.products.WithID(FULL_VERSION_RPODUCT).hasReceipt : false;
        }
    }
    #endregion

    public IAPController()
    {
        InitializePurchasing();
    }

    public static void Init()
    {
        instance = new IAPController();
    }

    public void InitializePurchasing()
    {
        // Returns early so that a retry or a repeated Init does not initialize Unity IAP again
        // once the store is ready.
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        Debug.Log("IAP Initialization start");

        builder.AddProduct(FULL_VERSION_RPODUCT, ProductType.NonConsumable);

        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void AddOnPurchaseListener(System.Action<bool> listener)
    {
        // A listener added again (the menu adds its own at every Buy) is still told once.
        onProductPurchased -= listener;
        onProductPurchased += listener;
    }

    public string GetProductTransactionID(string marketID)
    {       
        // Looks the product up by its store-specific ID rather than the product ID, and requires
        // an initialized store because m_StoreController is used directly.
        return m_StoreController.products.WithStoreSpecificID(marketID).transactionID;
    }

    #region Store Controller
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP OnInitialized: PASS " + Time.realtimeSinceStartup);
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Schedules InitializePurchasing again through TimersManager with argument 1, and keeps
        // doing so for as long as initialization fails.
        TimersManager.AddTimer(1, InitializePurchasing);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log(String.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        // Reports success to listeners for whatever product arrives, then returns Complete so the
        // store no longer holds the purchase as pending.
        if (onProductPurchased != null)
        {
            onProductPurchased.Invoke(true);
        }
        return PurchaseProcessingResult.Complete;
    }

    public void ConfirmPendingPurchase()
    {
        // Searches all products for the full-version ID and confirms only that one; it only logs
        // when the store is not ready or the product is absent.
        if (IsInitialized())
        {
            Product[] products = m_StoreController.products.all;

            foreach (Product p in products)
            {
                if (p.definition.id == FULL_VERSION_RPODUCT)
                {
                    Debug.Log("Purchase confirmed");
                    m_StoreController.ConfirmPendingPurchase(p);
                    return;
                }
            }

            Debug.Log("Can't fint product with given id to confirm");
        }
        else
        {
            Debug.Log("ConfirmPendingPurchase FAIL. Not initialized.");
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (onProductPurchased != null)
        {
            onProductPurchased.Invoke(false);
        }
        Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
    #endregion

    #region Purchases
    public void BuyFullGameVersion()
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(FULL_VERSION_RPODUCT);

            // An unknown or unavailable product is only logged; listeners are not called in this
            // branch, unlike in the uninitialized case below.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(String.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            if(onProductPurchased != null)
            {
                onProductPurchased.Invoke(false);
            }
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// Apple platforms ask the store to restore transactions and only log the result. On Android
    /// nothing is requested; it just logs each product that has a receipt. Other platforms do
    /// nothing.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => { Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore."); });
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            Product[] products = m_StoreController.products.all;

            foreach (Product p in products)
            {
                if (p.hasReceipt)
                {
                    Debug.Log("Restored " + p.metadata.localizedTitle + " receipt " + p.receipt);
                }
            }
        }
    }
    #endregion
}
