/*
 * Wraps Unity IAP for the game's jewel packs. The constructor builds a catalogue of seven
 * consumable packs keyed by item name. Initialize registers them, plus one non-consumable pack,
 * under Google Play store ids and starts UnityPurchasing with this object as listener. One
 * purchaseResult field carries purchase state: BuyProductID sets Proccessing, and store callbacks
 * or local failures move it to a final value. Callers yield on WaitForMacketPurchse, which starts
 * a purchase and polls IsDone every frame, then read the outcome with GetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

public class RiverPurchaseManager : Singleton<RiverPurchaseManager>, IStoreListener
{
    private IStoreController m_Controller;
    private IAppleExtensions m_StoreExtensionProvider;

    private PurchaseResult purchaseResult;
    private CrossPlatformValidator validator;
    public const string START_PACK_ITEM_NAME = "start_pack";
    public const string EXTRA_PACK_ITEM_NAME = "extra_pack";
    public const string BRONZE_PACK_ITEM_NAME = "bronze_pack";
    public const string SILVER_PACK_ITEM_NAME = "silver_pack";
    public const string ION_PACK_ITEM_NAME = "iron_pack";
    public const string GOLD_PACK_ITEM_NAME = "gold_pack";
    public const string PLATINUM_PACK_ITEM_NAME = "plantinum_pack";

    /// <summary>
    /// Sets registration order and which catalogue entries are added as consumables.
    /// </summary>
    private List<string> purchaseNameList;
    private Dictionary<string, IAPItem> purchaseList;
    public const string UNLIMITED_PACK_ITEM_NAME = "unlimited_pack";
    private const string HEART_UNLIMITED_ITEM_ID = "pack_unlimited_hearts";
    private IAPItem currentIAP;

    public RiverPurchaseManager()
    {
        // Every name here must be a key of the dictionary below, or Initialize throws
        // KeyNotFoundException at the lookup.
        purchaseNameList = new List<string> {START_PACK_ITEM_NAME, EXTRA_PACK_ITEM_NAME, BRONZE_PACK_ITEM_NAME, SILVER_PACK_ITEM_NAME, ION_PACK_ITEM_NAME, GOLD_PACK_ITEM_NAME, PLATINUM_PACK_ITEM_NAME};
        var tmp = new Dictionary<string, IAPItem>()
        {
            {START_PACK_ITEM_NAME, new IAPItem {ItemId = START_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.start_pack", Jewels = 50, Price = 4.99f}},
            {EXTRA_PACK_ITEM_NAME, new IAPItem {ItemId = EXTRA_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.extra_pack", Jewels = 10, Price = 0.99f}},
            {BRONZE_PACK_ITEM_NAME, new IAPItem {ItemId = BRONZE_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.bronze_pack", Jewels = 55, Price = 4.99f}},
            {SILVER_PACK_ITEM_NAME, new IAPItem{ItemId = SILVER_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.silver_pack", Jewels = 115, Price = 9.99f}},
            {ION_PACK_ITEM_NAME, new IAPItem {ItemId = ION_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.iron_pack", Jewels = 235, Price = 19.99f}},
            {GOLD_PACK_ITEM_NAME, new IAPItem {ItemId = GOLD_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.gold_pack", Jewels = 370, Price = 29.99f}},
            {PLATINUM_PACK_ITEM_NAME, new IAPItem {ItemId = PLATINUM_PACK_ITEM_NAME, ProductId = "com.river.hellomrmonkey.plantinum_pack", Jewels = 650, Price = 49.99f}}
        };
        purchaseList = tmp;
    }

    public void Initialize()
    {
        var module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        var builder = ConfigurationBuilder.Instance(module);

        builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

        for (int i = 0; i < purchaseNameList.Count; i++)
        {
            var tmp = purchaseNameList[i];
            var tmp2 = purchaseList[tmp].ProductId;
            // The item name is the store-independent id and ProductId is the Google Play id, so
            // later WithID lookups use ItemId, not ProductId.
            builder.AddProduct(tmp, ProductType.Consumable, new IDs{ {tmp2, GooglePlay.Name}});
        }

        // Registered outside the catalogue, so GetIAPItem returns null for this name. As a
        // non-consumable its receipt stays on the product, which IsPurchaedNonComsumable checks.
        builder.AddProduct(UNLIMITED_PACK_ITEM_NAME, ProductType.NonConsumable, new IDs{ {HEART_UNLIMITED_ITEM_ID, GooglePlay.Name}});

        // Built once here and used by ProcessPurchase to check receipts.
        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        RiverLogger.Log("m_Controller = " + m_Controller);
        RiverLogger.Log("m_StoreExtensionProvider = " + m_StoreExtensionProvider);
        // Both are assigned in OnInitialized, so this stays false until the store finishes
        // initializing.
        return m_Controller != null && m_StoreExtensionProvider != null;
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            RiverLogger.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restore is attempted only on iOS and macOS players; elsewhere it just logs.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            RiverLogger.Log("RestorePurchases started ...");

            m_StoreExtensionProvider.RestoreTransactions(OnTransactionsRestored);
        }
        else
        {
            RiverLogger.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// The restore outcome is ignored and purchaseResult is left unchanged.
    /// </summary>
    public void OnTransactionsRestored(bool success)
    {

    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {

        m_Controller = controller;
        m_StoreExtensionProvider = extensions.GetExtension<IAppleExtensions>();

        RiverLogger.Log("m_Controller = " + m_Controller);
        RiverLogger.Log("m_StoreExtensionProvider = " + m_StoreExtensionProvider);

        // Deferred purchases are only logged and do not change purchaseResult.
        m_StoreExtensionProvider.RegisterPurchaseDeferredListener(OnDeferred);

        RiverLogger.Log("Available items:");
        // currentIAP is bought again only if the state is still Proccessing when initialization
        // completes.
        if (purchaseResult == PurchaseResult.Proccessing) {
            BuyProductID(currentIAP);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        RiverLogger.Log("Billing failed to initialize!");
        // Every failure reason is only logged; purchaseResult is not changed here.
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                RiverLogger.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                RiverLogger.Log("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                RiverLogger.Log("No products available for purchase!");
                break;
        }
    }

    private void BuyProductID(IAPItem iap)
    {
        // Set before any check, so a waiting caller keeps polling until one of the final
        // assignments below.
        purchaseResult = PurchaseResult.Proccessing;
        currentIAP = iap;
        // iap must not be null, since it is read here before the try.
        RiverLogger.Log("IAPItem = " + iap.ProductId);
        try
        {

            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_Controller.products.WithID(iap.ItemId);
                RiverLogger.Log("product = " + product);
                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {

                    // This is the only path that returns with the state still Proccessing;
                    // ProcessPurchase or OnPurchaseFailed later set the final value.
                    RiverLogger.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_Controller.InitiatePurchase(product);
                    return;
                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    RiverLogger.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // Initialization is only started here; this call still falls through and ends as
                // UnknownError.
                Initialize();
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initialization.
                RiverLogger.Log("BuyProductID FAIL. Not initialized.");
            }

        }
        catch (Exception e)
        {
            // Otherwise, something else happened report an unknown error
            RiverLogger.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }

        // Reached on a missing or unavailable product, no initialization, or an exception.
        purchaseResult = PurchaseResult.UnknownError;
    }

    /// <summary>
    /// True only when the store is initialized and the unlimited pack has a receipt.
    /// </summary>
    public bool IsPurchaedNonComsumable() {
        if (m_Controller != null)
        {
            Product product = m_Controller.products.WithID(UNLIMITED_PACK_ITEM_NAME);
            if (product != null && product.hasReceipt)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called when a purchase completes.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Receipts are validated only on Android, iOS and macOS; elsewhere the purchase is marked
        // Complete with no check.
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer) {
                try {
                    // Validate throws IAPSecurityException for a receipt that fails the check; a
                    // valid receipt can contain several entries, and each one is reported.
                    IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
                    // For informational purposes, we list the receipt(s)
                    Debug.Log("Receipt is valid. Contents:");
                    foreach (IPurchaseReceipt productReceipt in result) {
                        GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                        if (null != google) {
                            Debug.Log(google.purchaseState);
                            Debug.Log(google.purchaseToken);
                            var data = new Dictionary<string, string>{
                            {"purchaseState", google.purchaseState.ToString()},
                            {"purchaseToken", google.purchaseToken}
                        };
                        // Sends the Google purchase state and token as a JSON tracking event under
                        // "receipt".
                        Singleton<RiverServer>.Instance.UserTracking(
                            "receipt", 
                            google.productID,
                            Json.Serialize(data));
                    }

                    AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                    if (null != apple) {
                        var data = new Dictionary<string, string>{
                            {"originalTransactionIdentifier", apple.originalTransactionIdentifier},
                            {"cancellationDate", apple.cancellationDate.ToString()},
                            {"quantity", apple.quantity.ToString()}
                        };
                        Singleton<RiverServer>.Instance.UserTracking(
                            "receipt", 
                            apple.productID,
                            Json.Serialize(data));
                    }
                }
            } catch (IAPSecurityException) {
                // The state becomes SecurityError, but the store is still told Complete so it
                // stops delivering this purchase; the raw receipt is tracked as "receipt_fake".
                purchaseResult = PurchaseResult.SecurityError;
                var data = new Dictionary<string, string>{
                    {"receipt", e.purchasedProduct.receipt}
                };
                Singleton<RiverServer>.Instance.UserTracking(
                    "receipt_fake", 
                    e.purchasedProduct.definition.id,
                    Json.Serialize(data));
                return PurchaseProcessingResult.Complete;                
            }
        }
        // Both a validated purchase and an unchecked one on other platforms end here.
        purchaseResult = PurchaseResult.Complete;
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        RiverLogger.Log("Purchase failed: " + item.definition.id);
        RiverLogger.Log(r);
        // Fail is a final state, so WaitForMacketPurchse stops waiting.
        purchaseResult = PurchaseResult.Fail;
    }

    void OnDeferred(Product item)
    {
        RiverLogger.Log("Purchase deferred: " + item.definition.id);
    }



    /// <summary>
    /// For example, GetIAPItem("gold_pack") passed here moves the state from None to Proccessing
    /// and then to Complete once ProcessPurchase runs; the caller then reads GetState.
    /// </summary>
    public IEnumerator WaitForMacketPurchse(IAPItem virtualpack) {
        purchaseResult = PurchaseResult.None;
        BuyProductID(virtualpack);
        while (!IsDone()) {
            yield return null;
        }
        RiverLogger.Log("purchaseResult = "+ purchaseResult);
    }

    /// <summary>
    /// Lets outside code force a state; a final value ends any wait in progress.
    /// </summary>
    public void SetState(PurchaseResult _result) {
        purchaseResult = _result;
    }

    public PurchaseResult GetState() {
        return purchaseResult;
    }

    /// <summary>
    /// Returns null for names outside the seven consumables, including the unlimited pack.
    /// </summary>
    public IAPItem GetIAPItem(string name) {
        if (purchaseList.ContainsKey(name)) {
            return purchaseList[name];
        } else {
            return null;
        }
    }


    /// <summary>
    /// None and Proccessing are the only waiting states; any other value ends the polling loop.
    /// </summary>
    public bool IsDone() {
        switch (purchaseResult) {
        case PurchaseResult.None:
        case PurchaseResult.Proccessing:
            return false;
        default:
            return true;
        }
    }

}
