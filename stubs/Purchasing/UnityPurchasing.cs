// Stand-in for Unity IAP (UnityEngine.Purchasing): the store listener and controller, the catalogue
// that ConfigurationBuilder collects, products and their metadata, purchase results and reasons.
// Initialising hands the catalogue's products to OnInitialized (no store is reached, so the metadata
// is blank). Every purchase the game starts fails as unpaid (OnPurchaseFailed, PaymentDeclined).
// Only a test's own call to UnityPurchasing.CompletePurchaseForTest raises ProcessPurchase, with a
// receipt that the store signs; a game server checks a receipt with StandInStoreReceipts.IsIssued, as a
// real one asks the store whether it issued a purchase.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        UserCancelled,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
            storeSpecificId = id;
        }

        public string id { get; }
        public string storeSpecificId { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            this.localizedPrice = localizedPrice;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> byId = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition d in definitions)
                byId[d.id] = new Product(d, new ProductMetadata(string.Empty, string.Empty, 0m));
        }

        public Product WithID(string id)
        {
            Product p;
            return id != null && byId.TryGetValue(id, out p) ? p : null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        static StoreController s_Controller;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            s_Controller = new StoreController(listener, new ProductCollection(builder.products));
            listener.OnInitialized(s_Controller, s_Controller);
        }

        // For tests only: the store reports a paid purchase of productId to the listener, as it does
        // after a payment goes through, with the receipt the store signs (StandInStoreReceipts).
        // Nothing in the game or the host calls this.
        public static PurchaseProcessingResult CompletePurchaseForTest(string productId, string transactionId)
        {
            Product product = s_Controller?.products.WithID(productId);
            if (product == null)
                throw new InvalidOperationException("No initialised store has product " + productId);
            product.transactionID = transactionId;
            product.receipt = StandInStoreReceipts.Issue(productId, transactionId);
            PurchaseProcessingResult result = s_Controller.listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result == PurchaseProcessingResult.Pending)
                s_Controller.pending.Add(product);
            return result;
        }

        // For tests only: products whose purchase the listener has left pending and not yet confirmed.
        public static bool IsPendingForTest(string productId)
        {
            return s_Controller != null && s_Controller.pending.Exists(p => p.definition.id == productId);
        }

        sealed class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal readonly IStoreListener listener;
            internal readonly List<Product> pending = new List<Product>();

            internal StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                pending.Remove(product);
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }
    }

    // The receipts of purchases that the stand-in store completed: the store's usual receipt form
    // ({"Store", "TransactionID", "Payload"}) whose payload names the product and carries the store's
    // signature of product and transaction. Only the store issues them; a server checks one with
    // IsIssued before it grants anything.
    public static class StandInStoreReceipts
    {
        const string Store = "StandInStore";
        static readonly byte[] s_Key = Encoding.UTF8.GetBytes("stand-in store signing key");

        internal static string Issue(string productId, string transactionId)
        {
            var payload = new Newtonsoft.Json.Linq.JObject { ["productId"] = productId, ["signature"] = Sign(productId, transactionId) };
            return new Newtonsoft.Json.Linq.JObject { ["Store"] = Store, ["TransactionID"] = transactionId, ["Payload"] = payload.ToString(Newtonsoft.Json.Formatting.None) }
                .ToString(Newtonsoft.Json.Formatting.None);
        }

        // The receipt is one the store issued for that product and transaction.
        public static bool IsIssued(string receipt, string productId, string transactionId)
        {
            try
            {
                var r = Newtonsoft.Json.Linq.JObject.Parse(receipt ?? string.Empty);
                var payload = Newtonsoft.Json.Linq.JObject.Parse((string)r["Payload"] ?? string.Empty);
                return (string)r["Store"] == Store && (string)r["TransactionID"] == transactionId && !string.IsNullOrEmpty(transactionId)
                    && (string)payload["productId"] == productId
                    && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes((string)payload["signature"] ?? string.Empty), Encoding.ASCII.GetBytes(Sign(productId, transactionId)));
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException || e is InvalidCastException)
            {
                return false;
            }
        }

        static string Sign(string productId, string transactionId)
        {
            using (var hmac = new HMACSHA256(s_Key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(productId + "\n" + transactionId)));
        }
    }
}
