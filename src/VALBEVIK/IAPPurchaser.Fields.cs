using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace VALBEVIK
{
    // The purchasing service's controller and extensions once it is initialised, the purchases in
    // flight by product id, and the purchases the store reported before the player signed in.
    public partial class IAPPurchaser
    {
        private IStoreController m_StoreController;
        private IExtensionProvider m_StoreExtensionProvider;
        private Dictionary<string, PurchaseOperation> m_PurchaseOperations;
        private List<PurchaseEventArgs> m_QueuedPurchasesFromBeforeLogin;
    }
}
