using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Game.Managers;
using Game.Network.SerializableData;
using Garmerel.Utils;

/// <summary>
/// Receives Unity IAP callbacks for the bank items and forwards completed purchases to the game
/// server and analytics. Only one purchase is tracked at a time, through the last product and bank
/// id given to BuyConsumable.
/// </summary>
public class PurchaserManager : Singleton<PurchaserManager>, IStoreListener
{
    /// <summary>
    /// Static, so a second instance or a repeated Init reuses the controller already initialized
    /// instead of registering products again.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtensionProvider;

    public IStoreController StoreController
    {
        get { return _storeController; }
    }

    private string _lastConsumableProduct;
    private string _lastServerBankId;
	private BankLibData[] _items;

    /// <summary>
    /// Stores the items on every call, but starts initialization only while no controller exists.
    /// Items passed after a successful initialization are kept but never registered with the store.
    /// </summary>
    public void Init(BankLibData[] items)
    {
		_items = items;
        if (_storeController == null)
        {
            Debug.Log("Init purchasing controller");
            InitializePurchasing();
        }
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		// Throws if Init was never called, because _items is still null here.
		Debug.Log("Bank items count : " + _items.Length);
        for (int i = 0; i < _items.Length; i++)
        {
            string androidSKU = string.Empty;
            string iosSKU = string.Empty;

            // An item without an "and" or "ios" entry keeps an empty SKU for that store. If an
            // item has several entries for one platform, the last one wins.
            for (int j = 0; j < _items[i].platformId.Length; j++)
            {
                if (_items[i].platformId[j].platform == "and")
                {
                    androidSKU = _items[i].platformId[j].data;
                }
                else if (_items[i].platformId[j].platform == "ios")
                {
                    iosSKU = _items[i].platformId[j].data;
                }
            }

            // Every bank item is registered as Consumable under its commonId, and the
            // store-specific SKU is mapped per store. Purchases are later looked up by commonId.
            builder.AddProduct(_items[i].commonId, ProductType.Consumable,
                               new IDs { { iosSKU, AppleAppStore.Name },
										   { androidSKU, GooglePlay.Name }
									   }
							  );
        }
        // Asynchronous: the result arrives through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return _storeController != null && _storeExtensionProvider != null;
    }

    public void BuyConsumable(string commonProductId, string serverBankId)
    {
        // Remembered so ProcessPurchase can accept only this product and report it under this
        // server bank id. A second call before the first completes overwrites both values.
        _lastConsumableProduct = commonProductId;
        _lastServerBankId = serverBankId;
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductId(commonProductId);
    }

    private void BuyProductId(string productId)
    {
        // If Purchasing has been initialized ...
        try
        {
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = _storeController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    _storeController.InitiatePurchase(product);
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
            // Complete the unexpected exception handling ...
        catch (Exception e)
        {
            // ... by reporting any unexpected exception for later diagnosis.
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Ordinal match against the last requested product. Any other purchase, such as one
        // restored at launch, is logged and still returned as Complete below, so it is not
        // reported to the server.
        if (string.Equals(args.purchasedProduct.definition.id, _lastConsumableProduct, StringComparison.Ordinal))
        {
            Debug.Log("Package name : com.garmerel.neon");
            Debug.Log("Purchase SKU " + args.purchasedProduct.definition.storeSpecificId);
            Debug.Log("Purchase TransactionID " + args.purchasedProduct.transactionID);
            Debug.Log("Purchase localizedPrice : " + args.purchasedProduct.metadata.localizedPrice);

            // Validation is done locally against the store keys embedded in the app and the bundle
            // identifier. Validate throws on an invalid receipt, so the code below runs only for
            // receipts that pass.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

            IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");

            // Only Google Play receipts are reported to the server, AppsFlyer and Facebook. Any
            // other receipt type passes through this loop without being reported.
            foreach (IPurchaseReceipt productReceipt in result)
            {
                GooglePlayReceipt googleReceipt = productReceipt as GooglePlayReceipt;
                if (null != googleReceipt)
                {
                    Debug.Log(googleReceipt.transactionID);
                    Debug.Log(googleReceipt.purchaseState);

                    // The server gets the bank id from BuyConsumable, the store SKU and the
                    // purchase token.
                    NetworkClientManager.Instance.ReportPurchase(_lastServerBankId, args.purchasedProduct.definition.storeSpecificId, googleReceipt.purchaseToken);
                    AppsFlyerManager.Instance.SendRevenue(args.purchasedProduct.definition.storeSpecificId,
                                                          args.purchasedProduct.metadata.localizedPriceString,
                                                          args.purchasedProduct.metadata.isoCurrencyCode);
                    
                    FacebookManager.Instance.ReportPurchase(args.purchasedProduct.metadata.localizedPrice, 
                                                            args.purchasedProduct.metadata.isoCurrencyCode);
                }
            }

            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        }
        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, 
        // and when that save is delayed.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                                product.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// The billing-initialized event fires only after both fields are set, so IsInitialized is
    /// already true when listeners run.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        _storeExtensionProvider = extensions;
        EventManager.Instance.CallOnBillingInitialized();
    }
}
