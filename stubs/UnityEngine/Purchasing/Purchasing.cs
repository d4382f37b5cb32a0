// Stand-in for Unity IAP (UnityEngine.Purchasing): the store answers unpaid; only a test's own call (UnityPurchasing.TestMakeStorePay) makes it pay.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        void OnInitializeFailed(InitializationFailureReason error, string message);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public partial class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public ProductDefinition(string id, string storeSpecificId, ProductType type) { this.id = id; this.storeSpecificId = storeSpecificId ?? id; this.type = type; }
        public ProductDefinition(string id, ProductType type) : this(id, id, type) { }
    }

    public partial class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
    }

    public partial class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public Product(ProductDefinition definition) { this.definition = definition; }
    }

    public partial class ProductCollection
    {
        readonly List<Product> list = new List<Product>();
        public ProductCollection(IEnumerable<Product> products) { list.AddRange(products); }
        public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
    }

    public partial class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IPurchasingModule { }

    public partial class StandardPurchasingModule : IPurchasingModule
    {
    }

    public partial class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
    }

    public static partial class UnityPurchasing
    {
        // Test hook only: nothing in the program sets it. When true the store initializes and every purchase pays.
        public static bool TestMakeStorePay;
        static int nextTransaction;

        class Extensions : IExtensionProvider { }

        class Store : IStoreController
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }
            public Store(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
            public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }
            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable); return; }
                if (!TestMakeStorePay) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable); return; }
                product.transactionID = "test-" + (++nextTransaction);
                product.receipt = "{\"Store\":\"test\",\"TransactionID\":\"" + product.transactionID + "\"}";
                // The PurchaseProcessingResult returned by the listener is discarded, so returning
                // Pending keeps nothing open. Unity IAP keeps a Pending transaction and hands it
                // to ProcessPurchase again until ConfirmPendingPurchase is called for it.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            /// <summary>
            /// Empty body: nothing is finished or recorded here, whereas in Unity IAP this call
            /// completes the pending transaction with the store.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { }
        }
    }
}
