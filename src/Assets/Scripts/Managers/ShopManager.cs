/*
 * Loads a shop catalogue from a JSON string into three product lists (soft currency, hard currency
 * and bundles) and a list of purchased non-consumable ids. It passes every product to an
 * IAPManager and then copies the store's localized prices back onto each product by id. A purchase
 * goes to IAPManager only when it reports itself initialized; otherwise a retry dialog opens. Each
 * product grants its reward in OnPurchaseCompleted by changing the game save, saving it and
 * refreshing the current screen's player stats. InitializeIAP and FetchPricesFromIAP read the
 * lists that FetchProducts builds, so calling them first works on empty lists.
 */
using System.Collections.Generic;
using Language;
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using Assets.Scripts.UI;
using UnityEngine.Networking;
using SimpleJSON;
using System.Linq;

namespace Assets.Scripts.Managers
{
    public class ShopManager : Manager<ShopManager>
    {
        /// <summary>
        /// Base of every shop item. FetchData fills id and thumbnail from JSON, while Price and
        /// PriceString keep their default values until FetchPricesFromIAP copies store metadata
        /// into them.
        /// </summary>
        public abstract class Product
        {
            protected string id;
            protected decimal price;
            protected string priceString;
            protected string thumbnailUrl;

            public string Id { get { return id; } }
            public string ThumbnailUrl { get { return thumbnailUrl; } }
            public string PriceString { set { priceString = value; } get {return priceString;} }
            public decimal Price { set {price = value;} get {return price;} }

            /// <summary>
            /// Reads only the fields shared by all products; each subclass's FromJSON reads its own
            /// fields around this call.
            /// </summary>
            public void FetchData(JSONNode node)
            {
                id = node["id"].Value;
                thumbnailUrl = node["thumbnailUrl"].Value;
            }

            /// <summary>
            /// Grants the purchased reward; every subclass here saves the game and refreshes the
            /// player stats UI as part of it.
            /// </summary>
            public abstract void OnPurchaseCompleted();
        }  

        public abstract class QuantityProduct : Product
        {
            /// <summary>
            /// Amount of currency that OnPurchaseCompleted adds to the balance.
            /// </summary>
            protected int quantity;

            public int Quantity { set {quantity = value;} get {return quantity;} }
        }

        public class SCProduct : QuantityProduct
        {
            public static SCProduct FromJSON(JSONNode node)
            {
                var product = new SCProduct();
                product.FetchData(node);
                // The JSON "quantity" is the number of soft-currency units granted per purchase.
                product.Quantity = node["quantity"].AsInt;
                return product;
            }

            public override void OnPurchaseCompleted()
            {
                // The balance is changed first, then saved so the grant persists, and the UI
                // refresh comes last so it shows the new balance.
                Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.SoftCurrency.AddValue(quantity);
                Manager<MainManager>.Instance().GameSaveSystem().SaveToStorage();
                ScreenManager.Instance().GetCurrent().RefreshPlayerStatsUI();
            }
        }

        public class HCProduct : QuantityProduct
        {
            public static HCProduct FromJSON(JSONNode node)
            {
                var product = new HCProduct();
                product.FetchData(node);
                product.Quantity = node["quantity"].AsInt;
                return product;
            }

            public override void OnPurchaseCompleted()
            {
                // Same sequence as SCProduct, applied to hard currency.
                Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject.HardCurrency.AddValue(quantity);
                Manager<MainManager>.Instance().GameSaveSystem().SaveToStorage();
                ScreenManager.Instance().GetCurrent().RefreshPlayerStatsUI();
            }
        }

        public class BundleProduct : Product
        {
            /// <summary>
            /// Upper bound on checkpoint starts the player can hold after a bundle grant.
            /// </summary>
            private const int MAX_CHECKPOINTS = 10;

            private List<string> covers;
            private List<string> skins;
            private int softCurrency;
            private int hardCurrency;
            private int checkpointStarts;

            public BundleProduct(List<string> covers, List<string> skins, int sc, int hc, int checkpoints)
            {
                this.covers = covers;
                this.skins = skins;
                softCurrency = sc;
                hardCurrency = hc;
                checkpointStarts = checkpoints;
            }

            public static BundleProduct FromJSON(JSONNode node)
            {
                // ConvertNodeToList casts its argument to JSONArray, so covers and skins are
                // expected as arrays. The three numeric fields fall back to 0 when their node
                // tests false.
                var contents = node["contents"];
                var covers = ConvertNodeToList(contents["covers"]);
                var skins = ConvertNodeToList(contents["skins"]);
                var sc = contents["softCurrency"] ? contents["softCurrency"].AsInt : 0;
                var hc = contents["hardCurrency"]  ? contents["hardCurrency"].AsInt : 0;
                var checkpoints = contents["checkpointStarts"]  ? contents["checkpointStarts"].AsInt : 0;

                // The constructor leaves id and thumbnailUrl unset, so FetchData must run on the
                // new instance before it is returned.
                var product = new BundleProduct(covers, skins, sc, hc, checkpoints);
                product.FetchData(node);
                return product;
            }

            public override void OnPurchaseCompleted()
            {
                // Each cover entry is passed as a level name to UnlockLevel. Level saves are
                // written only when at least one level was unlocked.
                if(covers.Count > 0) 
                {
                    covers.ForEach(levelName => {
                        LevelSaveManager.Instance.UnlockLevel(levelName);
                    });

                    LevelSaveManager.Instance.LevelSaveSystem.SaveToStorage();
                }

                skins.ForEach(skinId => {
                    Manager<InventoryManager>.Instance().BuySkinProductFromBundle(skinId);
                });

                var userData = Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject;
                userData.SoftCurrency.AddValue(softCurrency);
                userData.HardCurrency.AddValue(hardCurrency);
                // Checkpoint starts are capped rather than summed. For example, holding 8 and
                // buying a bundle with 5 gives min(10, 13) = 10.
                userData.CheckpointStarts.SetValue(Mathf.Min(MAX_CHECKPOINTS, userData.CheckpointStarts.GetValue() + checkpointStarts));

                Manager<MainManager>.Instance().GameSaveSystem().SaveToStorage();

                // Records the bundle id so BundleAlreadyPurchased reports it as owned, until
                // FetchProducts replaces the list.
                Manager<ShopManager>.Instance().AddPurchasedNonConsumable(id);
                ScreenManager.Instance().GetCurrent().RefreshPlayerStatsUI();
            }
        }

        /// <summary>
        /// Replaced by a fresh instance on every InitializeIAP call.
        /// </summary>
        private IAPManager iapManager = new IAPManager();
        private I18n i18n = I18n.Instance;

        private List<Product> scProducts = new List<Product>();
        private List<Product> hcProducts = new List<Product>();
        private List<Product> bundleProducts = new List<Product>();
        /// <summary>
        /// Ids of owned non-consumables; FetchProducts overwrites the list and a bundle purchase
        /// appends to it.
        /// </summary>
        private List<string> purchasedNonConsumables = new List<string>();

        public List<Product> SCProducts { get { return scProducts; } }
        public List<Product> HCProducts { get { return hcProducts; } }
        public List<Product> BundleProducts { get { return bundleProducts; } }

        public void AddPurchasedNonConsumable(string productId)
        {
            purchasedNonConsumables.Add(productId);
        }

        /// <summary>
        /// Turns a JSON array into the string values of its children; the node must be a JSONArray
        /// for the cast to succeed.
        /// </summary>
        private static List<string> ConvertNodeToList(JSONNode arrayNode)
        {
            return ((JSONArray)arrayNode).Children
                .Select(el => el.Value).ToList();
        }

        /// <summary>
        /// Each call replaces all four lists instead of merging them. The catalogue must hold
        /// "softCurrency", "hardCurrency" and "bundles" as arrays.
        /// </summary>
        public void FetchProducts(string jsonDb)
        {
            JSONNode node = JSON.Parse(jsonDb);

            scProducts = (((JSONArray)node["softCurrency"])
                .Children.Select(SCProduct.FromJSON)
                .Cast<Product>()).ToList();

            hcProducts = (((JSONArray)node["hardCurrency"])
                .Children.Select(HCProduct.FromJSON)
                .Cast<Product>()).ToList();

            bundleProducts = (((JSONArray)node["bundles"])
                .Children.Select(BundleProduct.FromJSON)
                .Cast<Product>()).ToList();

            purchasedNonConsumables = ConvertNodeToList(node["purchasedNonConsumables"]);
        }

        /// <summary>
        /// Skips products with a price of 0 or below. Before FetchPricesFromIAP every Price is 0,
        /// so the result is null. For prices 0, 4.99 and 1.99 it returns the 1.99 product.
        /// </summary>
        private Product GetCheapestProduct(List<Product> products) 
        {
            return products.Where(prod => prod.Price > 0)
                .OrderBy(prod => prod.Price).FirstOrDefault();
        }

        /// <summary>
        /// The cast holds as long as the list contains only SCProduct entries, which is how
        /// FetchProducts builds it.
        /// </summary>
        public SCProduct GetCheapestSCProduct() { return (SCProduct) GetCheapestProduct(SCProducts); }
        public HCProduct GetCheapestHCProduct() { return (HCProduct) GetCheapestProduct(HCProducts); }


        /// <summary>
        /// Builds a new list each time in the order soft currency, hard currency, bundles, so
        /// callers cannot change the stored lists through it.
        /// </summary>
        private List<Product> GetAllProducts()
        {
            var allProducts = new List<Product>();
            allProducts.AddRange(SCProducts);
            allProducts.AddRange(HCProducts);
            allProducts.AddRange(BundleProducts);
            return allProducts;
        }

        public void InitializeIAP(Action successCallback)
        {
            // A new IAPManager replaces the old one, so ShopInitialized reflects only the latest
            // initialization.
            iapManager = new IAPManager();
            iapManager.Initialize(GetAllProducts(), successCallback);
        }

        private void UpdateProductsPrices(List<Product> products, Dictionary<string, ProductMetadata> productsMetadata)
        {
            products.ForEach(prod => 
            {
                // Every product id must be a key in the metadata, or the dictionary indexer throws
                // KeyNotFoundException and the remaining products keep their old prices.
                prod.Price = productsMetadata[prod.Id].localizedPrice;
                prod.PriceString = productsMetadata[prod.Id].localizedPriceString;
            });
        }

        public void FetchPricesFromIAP()
        {
            var productsMetadata = iapManager.GetProductsMetadata();

            UpdateProductsPrices(scProducts, productsMetadata);
            UpdateProductsPrices(hcProducts, productsMetadata);
            UpdateProductsPrices(bundleProducts, productsMetadata);
        }

        public void PurchaseProduct(Product product)
        {
            // When the store is not ready, the purchase is not queued; the player retries through
            // the dialog.
            if(!ShopInitialized)
            {
                ShowPurchaseUninitializedMessage(product);
            }
            else
            {
                iapManager.InitiatePurchase(product.Id);
            }
        }

        public bool ShopInitialized { get { return iapManager.Initialized; } }

        public bool BundleAlreadyPurchased()
        {
            // Only the first bundle is checked. With no bundle at all the method returns true, so
            // callers treat a missing bundle like an owned one.
            BundleProduct bundle = GetBundle();
            if (bundle == null)
            {
                return true;
            }
            return purchasedNonConsumables.Exists(id => id.Equals(bundle.Id));
        }

        public void ShowPurchaseUninitializedMessage(Product product)
        {
            ScreenManager.Instance().GetCurrent().OpenDialog("MessageBox")
            .SetText("MessageBoxHeader", i18n.__("{MessageBoxError}"))
            .SetText("MessageBoxBody", i18n.__("{ShopUninitialized}"))
            .SetText("MessageBoxOK", i18n.__("{MessageBoxRetry}"))
            .SetNextAction(() => {
                // Retry calls PurchaseProduct again; if the store is still uninitialized, the same
                // dialog opens again.
                PurchaseProduct(product);
            });
        }

        public BundleProduct GetBundle()
        {
            // Only the first entry of bundleProducts is treated as the shop's bundle.
            if(bundleProducts.Count == 0)
            {
                return null;
            }
            return (BundleProduct) bundleProducts[0];
        }
    }
}
