using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using ServerObjects;


namespace VALBEVIK
{
    public partial class IAPPurchaser : Singleton<IAPPurchaser>, IStoreListener
    {

        public IAPPurchaser()
        {
        }

        // hookup start
        public void Start()
        {
            Debug.Log("[IAP TEST] iap purchaser starting...");
            if (m_StoreController == null)
            {
                InitializePurchasing();
            }
            Debug.Log("[IAP TEST] iap purchaser finished start()...");
        }

        /// <summary>
        /// Registers every non-empty platform product ID from the IAP sheet as a consumable.
        /// Initialization is asynchronous, so IsInitialized stays false until OnInitialized runs.
        /// </summary>
        public void InitializePurchasing()
        {
            Debug.Log("[IAP TEST] iap purchaser initializing purchasing...");
            if (IsInitialized())
            {
                Debug.Log("[IAP TEST] already initialized");
                return;
            }


            // Products with an empty ID for this platform are skipped, so they can never be bought
            // or recognised here.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (GSIAP gs in GSStaticData<GSIAP>.data.Values)
            {
                //IAP products are defined there for each platform in data/IAP sheet
                string productId = gs.ProductID();
                if (!string.IsNullOrEmpty(productId))
                {
                    builder.AddProduct(productId, ProductType.Consumable);
                }

            }

            UnityPurchasing.Initialize(this, builder);


            // The operation table is created only after the first initialization call. Until then,
            // BuyProductID keeps no record and ProcessPurchase finds no callbacks.
            m_PurchaseOperations = new Dictionary<string, PurchaseOperation>();
        }

        public bool IsInitialized()
        {
            // Both references are set together in OnInitialized. Either being null means the store
            // never finished loading.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        // use this for regular purchases (gems, currency packages, etc)
        public void BuyConsumable(string productID, Action<Product, ServerObj_Response> onComplete, Action<Product, string, string> onFailure)
        {
            Debug.Log("[IAP TEST] buying consumable: " + productID + "\n timestamp " + Time.realtimeSinceStartup);
            BuyProductID(productID, null, onComplete, onFailure);
        }

        //not used yet for downtype store
        public void BuyNonConsumable()
        {
            Debug.LogError("[IAP TEST] unused purchase flow");
        }

        //not used yet for downtype store
        public void BuySubscription()
        {
            Debug.LogError("[IAP TEST] unused purchase flow");
        }

        /// <summary>
        /// i saw this in an example but not in documentation.
        /// </summary>
        /// <param name="productId"></param>
        public ProductMetadata GetProductMetadata(string productId)
        {
            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    return product.metadata;
                }
                else
                {
                    Debug.Log("[IAP TEST] GetProductMetadata: FAIL for product: " + productId);
                }
            }
            else
            {
                Debug.Log("[IAP TEST] BuyProductID FAIL. Not initialized.");
            }
            return null;
        }

        #region PAYMENT FLOW
        /// <summary>
        /// Purchase records are keyed by product ID, so a second purchase of the same product
        /// before the first resolves replaces the first one's callbacks.
        /// </summary>
        private void BuyProductID(string productId, GSStoreItems storeItem, Action<Product, ServerObj_Response> onComplete, Action<Product, string, string> onFailure)
        {
            PurchaseOperation purchaseOperation = new PurchaseOperation();
            purchaseOperation.onComplete = onComplete;
            purchaseOperation.onFailure = onFailure;
            purchaseOperation.storeItem = storeItem;

            if (m_PurchaseOperations != null)
            {
                // The record is stored before the availability checks so that both failure
                // branches can remove it again.
                m_PurchaseOperations[productId] = purchaseOperation;
            }

            if (IsInitialized())
            {
                Product product = m_StoreController.products.WithID(productId);
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("[IAP TEST] Purchasing product asychronously: '{0}'", product.definition.id + "\n timestamp " + Time.realtimeSinceStartup));
                    Debug.Log("product transactionID  = " + product.transactionID);
                    Debug.Log("product localizedTitle = " + product.metadata.localizedTitle);
                    Debug.Log("product localizedPrice = " + product.metadata.localizedPrice);
                    purchaseOperation.product = product;

                    //this configures parameters corresponding to the user's platform, and attempts to buy from the platform
                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    string failureReason = "[IAP TEST] BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase";

                    //if failure callback, invoke with reason
                    if (purchaseOperation.onFailure != null)
                    {
                        // The product is passed as null here because no store product was
                        // resolved.
                        purchaseOperation.onFailure(null, productId, failureReason);
                    }

                    //if there's a record of purchase operation, remove it 
                    if (m_PurchaseOperations != null)
                    {
                        if (m_PurchaseOperations.ContainsKey(productId))
                        {
                            m_PurchaseOperations.Remove(productId);
                        }
                    }

                    Debug.Log(failureReason);
                }
            }
            else
            {
                string failureReason = "[IAP TEST] BuyProductID FAIL. Not initialized.";
                Debug.Log(failureReason);

                //if failure callback, invoke with reason
                if (purchaseOperation.onFailure != null)
                {
                    purchaseOperation.onFailure(null, productId, failureReason);
                }

                //if there's a record of purchase operation, remove it 
                if (m_PurchaseOperations != null)
                {
                    if (m_PurchaseOperations.ContainsKey(productId))
                    {
                        m_PurchaseOperations.Remove(productId);
                    }
                }
            }

            //refresh UI after attempting purchase
            CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyIap");
        }

        #endregion

        /// <summary>
        /// Only Apple platforms have an explicit restore. Restored items re-enter through
        /// ProcessPurchase like new purchases.
        /// </summary>
        public void RestorePurchases()
        {
            Debug.Log("[IAP TEST] RestorePurchases called");
         
            if (!IsInitialized())
            {
                Debug.Log("[IAP TEST] RestorePurchases FAIL. Not initialized.");
                return;
            }


            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                Debug.Log("[IAP TEST] RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions(
                    (result) =>
                    {
                        // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                        // no purchases are available to be restored.
                        Debug.Log("[IAP TEST] RestorePurchases continuing: " + result +
                            ". If no further messages, no purchases available to restore.");
                    });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("[IAP TEST] RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// called during login screen to process deferred IAP
        /// </summary>
        public void ProcessQueuedPurchasesFromBeforeLogin()
        {
            Debug.Log("[IAP TEST] ProcessQueuedPurchasesFromBeforeLogin called");

            if (!IsInitialized())
            {
                Debug.Log("[IAP TEST] ProcessQueuedPurchasesFromBeforeLogin FAIL. Not initialized.");
                return;
            }

            // A null list means nothing was ever queued. An empty list means earlier queued items
            // have all been handled.
            if (m_QueuedPurchasesFromBeforeLogin == null)//non-null with 0 count means we already looked for queued purchases and didnt find any
            {
                Debug.Log("[IAP TEST] ProcessQueuedPurchasesFromBeforeLogin: nothing queued.  exiting.");
                return;
            }

            Debug.Log("[IAP TEST] ProcessQueuedPurchasesFromBeforeLogin: " + m_QueuedPurchasesFromBeforeLogin.Count + " purchases queued from before login.");

            // The loop walks backwards so that removing the current element does not shift entries
            // that are still unvisited.
            for (int i = m_QueuedPurchasesFromBeforeLogin.Count - 1; i >= 0; i--)
            {
                var args = m_QueuedPurchasesFromBeforeLogin[i];
                Debug.Log("[IAP TEST] ProcessQueuedPurchasesFromBeforeLogin: processing queued " + args.purchasedProduct.definition.id);

                // ProcessPurchase re-queues the item if login has since been lost. In that case it
                // is added to the same list while this loop removes it.
                this.ProcessPurchase(args);
                m_QueuedPurchasesFromBeforeLogin.Remove(args);
            }
        }
        #region STORE CALLBACKS
        // Unity IAP purchases and restore responses and more are returned to this interface
        /// <summary>
        /// fired when store is loaded, json returned, all OK
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="extensions"></param>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("[IAP TEST] OnInitialized: PASS");

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
        }

        /// <summary>
        /// fired when store fails to load.  json, no connnection, etc..
        /// </summary>
        /// <param name="error"></param>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("[IAP TEST] OnInitializeFailed InitializationFailureReason:" + error);
        }

        /// <summary>
        /// fired when we recieve a receipt and product ID from the store
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            Debug.Log("[IAP TEST] ProcessPurchase called");

            // A consumable product has been purchased by this user.
            string productID = args.purchasedProduct.definition.id;

            //used to record successful/unsuccessful calls to our connection
            PurchaseOperation purchaseOperation = null;
            if (m_PurchaseOperations != null)
            {
                if (m_PurchaseOperations.ContainsKey(productID))
                {
                    purchaseOperation = m_PurchaseOperations[productID];
                }
            }


            // Recognition is checked against the IAP sheet, not against whether a purchase
            // operation exists. Restored or queued purchases without callbacks are still sent to
            // the server.
            if (GSIAP.IAPExists(args.purchasedProduct.definition.id))
            {
                Debug.LogFormat("[IAP TEST] ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id);
                Debug.Log("[IAP TEST] receipt: " + args.purchasedProduct.receipt);

                //depending on whether theres a user
                if (LoginManager.loggedIn)
                {
                    //send the message and process success/failure callbacks
                    SendServerMessage(purchaseOperation, args);
                }
                else//if theres no user loaded, add it to the queue to be processed when users load
                {
                    Debug.Log("[IAP TEST] ProcessPurchase while not logged in.  queuing purchase " + productID + " to be handled after login");
                    if (m_QueuedPurchasesFromBeforeLogin == null)
                    {
                        m_QueuedPurchasesFromBeforeLogin = new List<PurchaseEventArgs>();
                    }
                    m_QueuedPurchasesFromBeforeLogin.Add(args);
                }



                // Return a flag indicating whether this product has completely been received, or if the application needs 
                // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, 
                // and when that save is delayed. 
                return PurchaseProcessingResult.Pending;
            }
            // Or ... an unknown product has been purchased by this user.
            else
            {
                string failureReason = string.Format("[IAP TEST] ProcessPurchase: FAIL. Unrecognized product: '{0}'", productID);

                if (purchaseOperation != null )
                {
                    if (purchaseOperation.onFailure != null)
                    {
                        purchaseOperation.onFailure(args.purchasedProduct, productID, failureReason);
                        // The record is removed only when a failure callback exists. An operation
                        // without onFailure stays in the table.
                        m_PurchaseOperations.Remove(productID);
                    }
                }
                Debug.Log(failureReason);
                // Return a flag indicating that this product has been processed in error
                return PurchaseProcessingResult.Complete;
            }


        }

        /// <summary>
        /// The receipt and transaction ID go to the game server, and confirming the store
        /// transaction waits for its response.
        /// </summary>
        public void SendServerMessage(PurchaseOperation purchaseOperation, PurchaseEventArgs args)
        {
            string productID = args.purchasedProduct.definition.id;
            string receipt = args.purchasedProduct.receipt;
            string transactionId = args.purchasedProduct.transactionID;

            ServerManager.Instance.SendMSG_buyIAP(productID, receipt, transactionId,
            (response) =>
            {
                OnServerResponse(purchaseOperation, args, response);
            });
        }

        /// <summary>
        /// telegraph our purchase to the server
        /// </summary>
        /// <param name="purchaseOperation"></param>
        /// <param name="args"></param>
        private void SendServerMessageDev(PurchaseOperation purchaseOperation, PurchaseEventArgs args)
        {
            int iapIndex = purchaseOperation.storeItem.IAPID;

            ServerManager.Instance.SendMSG_buyIAPDev(iapIndex,
            (response) =>
           {
               OnServerResponse(purchaseOperation, args, response);
           });
        }

        /// <summary>
        /// telegraph our purchase to the server
        /// </summary>
        /// <param name="purchaseOperation"></param>
        /// <param name="productID"></param>
        private void SendServerMessageDevPlatform(PurchaseOperation purchaseOperation, string productID)
        {
            if (purchaseOperation == null)
            {
                Debug.LogWarningFormat("Tried dev purchase on platform and got null PurchaseOperation");
                return;
            }
            // storeItem is null for purchases started through BuyConsumable, so this path needs an
            // operation created with a store item.
            int iapIndex = purchaseOperation.storeItem.IAPID;

            ServerManager.Instance.SendMSG_buyIAPDev(iapIndex,
            (response) =>
            {
                if (response.success && response.error == null)
                {

                    if (purchaseOperation != null)
                    {
                        if (purchaseOperation.onComplete != null)
                        {
                            purchaseOperation.onComplete(purchaseOperation.product, response);
                        }
                    }
                }
                else
                {
                    if (response.error != null)
                    {
                        Debug.LogError("Purchase failure from game server: " + response.error);
                    }


                    //if there was no record of operation, no need to do callbacks
                    if (purchaseOperation != null)
                    {
                        if (purchaseOperation.onFailure != null)
                        {
                            purchaseOperation.onFailure(purchaseOperation.product, productID, response.error == null ? "unknown" : response.error);
                        }
                    }
                }

                //remove the record of a successful purchase
                m_PurchaseOperations.Remove(productID);
            });
        }

        /// <summary>
        /// Get PurchaseOperation of IAP purchase in progress
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public PurchaseOperation GetPurchaseOperation(string productID)
        {
            // This throws if called before InitializePurchasing has created the table.
            if (m_PurchaseOperations.ContainsKey(productID))
            {
                PurchaseOperation pOp = m_PurchaseOperations[productID];
                return pOp;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// either calls our success or error callbacks if connection was successful or not
        /// </summary>
        /// <param name="purchaseOperation"></param>
        /// <param name="args"></param>
        /// <param name="response"></param>
        public void OnServerResponse(PurchaseOperation purchaseOperation, PurchaseEventArgs args, ServerObj_Response response)
        {
            bool hasConfirmed = false;
            Product product = null;

            //args will never be null during login?
            if (args != null)
            {
                product = args.purchasedProduct;
            }
            else
            {
                // This fallback is reached only when args is null, but the confirm and analytics
                // calls below still read args.
                product = purchaseOperation.product;
            }

            string productID = product.definition.id;

            //we need to set this if we got an ok response 
            if (response.shouldConsumeIAP > 0)
            {
                // Confirming tells the store the consumable was delivered. Until then it keeps
                // resending the purchase to ProcessPurchase.
                m_StoreController.ConfirmPendingPurchase(args.purchasedProduct );
                hasConfirmed = true;
            }

            if (response.success && response.error == null)
            {

                if (hasConfirmed == false && response.shouldConsumeIAP < 0)
                {
                    m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
                    hasConfirmed = true;
                }

                if (response.shouldDOIAPAnalytics != 0)
                {
                    AnalyticsManager.Instance.IAPPurchased(args);
                }

                //if theres a record of purchase operation, and there are callbacks, call callback, and remove record (in confirm purchase above)
                if (purchaseOperation != null)
                {
                    if (purchaseOperation.onComplete != null)
                    {
                        purchaseOperation.onComplete(product, response);
                        // As on the failure side, the record is cleared only when the matching
                        // callback is present.
                        m_PurchaseOperations.Remove(productID);
                    }
                }
            }
            else
            {
                if (response.error != null)
                {
                    Debug.LogError("Purchase failure from game server: " + response.error);
                }


                //record failure.  we"ll need to replay to try again
                if (response.shouldDOIAPAnalytics != 0)
                {
                    AnalyticsManager.Instance.IAPFailed(args);
                }

                //if theres a record of purchase operation, and there are callbacks, call callback, and remove record (in confirm purchase above)
                if (purchaseOperation != null)
                {
                    if (purchaseOperation.onFailure != null)
                    {
                        purchaseOperation.onFailure(product, productID, response.error == null ? "unknown" : response.error);
                        m_PurchaseOperations.Remove(productID);
                    }
                }
            }

        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {

            // The log uses the store-specific ID, while the lookup below uses the generic
            // definition ID.
            string failureString = string.Format("[IAP TEST] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason);
            if (m_PurchaseOperations != null)
            {
                if (m_PurchaseOperations.ContainsKey(product.definition.id))
                {
                    PurchaseOperation pOp = m_PurchaseOperations[product.definition.id];
                    if (pOp.onFailure != null)
                    {
                        pOp.onFailure(product, product.definition.id, failureReason.ToString());
                    }
                    else if (failureReason == PurchaseFailureReason.UserCancelled)
                    {
                        LoadingManager.Instance.HideSmallLoad();
                    }

                    m_PurchaseOperations.Remove(product.definition.id);
                }
            }

            Debug.Log(failureString);
        }
        #endregion STORE CALLBACKS
    }
}
