// Stand-in for UnityEngine.Purchasing (the store): products get the prices a host or test sets; purchases answer unpaid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum InitializationFailureReason { PurchasingUnavailable }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
    /// <summary>
    /// Unity's PurchaseProcessingResult also has Pending, which keeps a purchase open until it is
    /// confirmed; here Complete is the only answer a listener can give.
    /// </summary>
    public enum PurchaseProcessingResult { Complete }

    public class ProductMetadata
    {
        public decimal localizedPrice { get; set; }
        public string localizedPriceString { get; set; }
    }

    public class ProductDefinition
    {
        public string id { get; set; }
        public ProductType type { get; set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; set; }
        public ProductMetadata metadata { get; set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();

        public Product WithID(string id) => list.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; set; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The module argument is ignored, and the builder always starts with no products, whereas
        /// Unity builds the store configuration from the modules passed.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initializes at once with the builder's products and the prices set in StandInStore.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StandInStore(listener);
            foreach (var d in builder.products)
            {
                StandInStore.prices.TryGetValue(d.id, out ProductMetadata m);
                controller.products.list.Add(new Product { definition = d, metadata = m ?? new ProductMetadata { localizedPriceString = "" } });
            }
            listener.OnInitialized(controller, new StandInStore.Extensions());
        }
    }

    /// <summary>The store's controller, and the switches a host or test uses: prices and one paid purchase.</summary>
    public class StandInStore : IStoreController
    {
        internal static readonly Dictionary<string, ProductMetadata> prices = new Dictionary<string, ProductMetadata>();
        static bool payNext;
        readonly IStoreListener listener;

        internal class Extensions : IExtensionProvider { }

        internal StandInStore(IStoreListener listener) { this.listener = listener; }

        public ProductCollection products { get; } = new ProductCollection();

        public static void SetPrice(string id, decimal price, string priceString)
        {
            prices[id] = new ProductMetadata { localizedPrice = price, localizedPriceString = priceString };
        }

        /// <summary>Makes the next purchase pay (only a test's own call does this).</summary>
        public static void PayNextPurchase() { payNext = true; }

        /// <summary>Answers unpaid (OnPurchaseFailed) unless PayNextPurchase was called.</summary>
        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            if (product == null) { listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable); return; }
            // The answer arrives before InitiatePurchase returns, and payNext is static, so it is
            // shared by every controller and used up by one paid purchase; Unity's store answers
            // later, once the platform's payment flow ends.
            if (!payNext) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
            payNext = false;
            listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }
    }
}
