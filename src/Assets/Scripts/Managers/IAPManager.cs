/*
 * Wraps Unity IAP for the shop's product list: Initialize registers each product and starts the
 * store, which answers through this class's IStoreListener methods. Only after OnInitialized has
 * stored the controller and run onReady may GetProductsMetadata and InitiatePurchase be called.
 * Each completed store purchase is reported to the backend and granted through the product's own
 * OnPurchaseCompleted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The store for the shop's products: currency packs are consumable, bundles are bought once.
    /// A paid purchase is reported to the game server and then granted.
    /// </summary>
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// Null until OnInitialized; Initialized reports it, and a failed start leaves it null, so
        /// onReady never runs.
        /// </summary>
        private IStoreController storeController;
        private List<ShopManager.Product> products = new List<ShopManager.Product>();
        private Action onReady;

        public bool Initialized
        {
            get { return storeController != null; }
        }

        public void Initialize(List<ShopManager.Product> products, Action onReady)
        {
            this.products = products;
            this.onReady = onReady;

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            products.ForEach(product => builder.AddProduct(product.Id,
                product is ShopManager.BundleProduct ? ProductType.NonConsumable : ProductType.Consumable));
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// One entry for every product id.
        /// </summary>
        public Dictionary<string, ProductMetadata> GetProductsMetadata()
        {
            var productsMetadata = new Dictionary<string, ProductMetadata>();
            // Keys are product ids; a repeated id keeps the last metadata written.
            products.ForEach(product => productsMetadata[product.Id] = storeController.products.WithID(product.Id).metadata);
            return productsMetadata;
        }

        public void InitiatePurchase(string productId)
        {
            storeController.InitiatePurchase(productId);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
            onReady();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("IAP initialization failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Matched by store id; an id not in the list is granted nothing but is still marked
            // Complete.
            ShopManager.Product product = products.Find(p => p.Id == e.purchasedProduct.definition.id);
            if (product != null)
            {
                // The grant below does not wait for the server: it happens whether the report
                // succeeds or fails.
                Manager<BackendService>.Instance().PurchaseProduct(
                    (status, body) => Debug.Log("Purchase recorded: " + product.Id),
                    (status, body) => Debug.Log("Purchase not recorded: " + product.Id + " " + body),
                    product.Id);
                product.OnPurchaseCompleted();
            }
            // Complete tells the store the purchase is finished, so it is not delivered to
            // ProcessPurchase again.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Debug.Log("Purchase failed: " + (product != null ? product.definition.id : string.Empty) + " " + reason);
        }
    }
}
