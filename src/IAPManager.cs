/*
 * Starts store setup when the object starts, then relays the store's callbacks to two delegates.
 * Until OnInitialized stores the controller, product lookups return null and buys fail at once. A
 * purchase reports either before BuyProductID returns, when the product is unknown or unavailable,
 * or later through ProcessPurchase or OnPurchaseFailed. During a restore, isRestoring diverts
 * purchase callbacks into restoredProductId, and the restore's own callback does the reporting.
 */
using System;
using ElvoZa;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Store listener over Unity IAP: registers GameSettings' subscription products and the shop
/// products bought through the store. Every purchase and every restore ends in exactly one
/// OnBuyProductFinish.
/// </summary>
public class IAPManager : Singleton<IAPManager>, IStoreListener
{
    /// <summary>
    /// Called once with the outcome of store setup.
    /// </summary>
    public Action<bool> OnInitFinish;
    public Action<string, bool> OnBuyProductFinish;

    private IStoreController controller;
    private IExtensionProvider extensions;
    private bool isRestoring;
    /// <summary>
    /// Last product delivered during the current restore; empty when none was.
    /// </summary>
    private string restoredProductId;

    void Start()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // GameSettings must be ready before Start, since both product lists are read from it here.
        SubscriptionProductModel[] subscriptions = GameSettings.SharedInstance.Settings.SubscriptionProducts;
        for (int i = 0; i < subscriptions.Length; i++)
        {
            builder.AddProduct(subscriptions[i].Id, ProductType.Subscription);
        }
        ShopProductModel[] shopProducts = GameSettings.SharedInstance.ShopProducts;
        for (int i = 0; i < shopProducts.Length; i++)
        {
            // These two are paid by rewarded video, not through the store.
            if (shopProducts[i].Id != "free_gift" && shopProducts[i].Id != "remove_ads_by_watch_video")
            {
                builder.AddProduct(shopProducts[i].Id, ProductType.Consumable);
            }
        }
        Debug.Log("IAP: initializing");
        // Setup finishes later in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public Product GetProductInfo(string productId)
    {
        if (controller == null)
        {
            return null;
        }
        return controller.products.WithID(productId);
    }

    public void BuyProductID(string productId)
    {
        Product product = GetProductInfo(productId);
        if (product == null || !product.availableToPurchase)
        {
            Debug.Log("IAP: product not available: " + productId);
            FinishBuy(productId, false);
            return;
        }
        Debug.Log("IAP: buying " + productId);
        controller.InitiatePurchase(product);
    }

    public void RestorePurchases()
    {
        if (controller == null)
        {
            Debug.Log("IAP: restore before initialization");
            // No product is known here, so the failure reports an empty id.
            FinishBuy(string.Empty, false);
            return;
        }
        Debug.Log("IAP: restoring");
        isRestoring = true;
        restoredProductId = string.Empty;
        extensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
        {
            isRestoring = false;
            Debug.Log("IAP: restore finished: " + result);
            // With several restored products, only the last id is reported.
            FinishBuy(restoredProductId, result);
        });
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("IAP: initialized");
        this.controller = controller;
        this.extensions = extensions;
        if (OnInitFinish != null)
        {
            OnInitFinish(true);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP: initialization failed: " + error);
        if (OnInitFinish != null)
        {
            OnInitFinish(false);
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        string productId = args.purchasedProduct.definition.id;
        Debug.Log("IAP: purchased " + productId);
        if (isRestoring)
        {
            // A restore reports once, when it finishes.
            restoredProductId = productId;
        }
        else
        {
            FinishBuy(productId, true);
        }
        // Complete tells the store the purchase is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("IAP: purchase failed: " + product.definition.id + " " + reason);
        // Reports at once, even while a restore is running.
        FinishBuy(product.definition.id, false);
    }

    private void FinishBuy(string productId, bool isSuccess)
    {
        if (OnBuyProductFinish != null)
        {
            OnBuyProductFinish(productId, isSuccess);
        }
    }
}
