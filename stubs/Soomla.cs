// Stand-in for the Soomla store plug-in, a billing service, not the real thing: it never charges; every purchase is answered unpaid (started, then cancelled).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla {
    public class SoomlaEntity {
        public string ItemId { get; }
        public SoomlaEntity(string itemId) { ItemId = itemId; }
    }
}

namespace Soomla.Store {
    public class MarketItem {
        public string ProductId { get; }
        public double Price { get; }
        /// <summary>
        /// Price in millionths, rounded, so 0.99 gives 990000; this and the fixed "USD" below come
        /// from the configured price here, where the real plug-in fills them from the store's own
        /// price data.
        /// </summary>
        public long MarketPriceMicros => (long)Math.Round(Price * 1e6);
        public string MarketCurrencyCode => "USD";
        public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
    }

    public class PurchasableVirtualItem : Soomla.SoomlaEntity {
        public PurchasableVirtualItem(string itemId) : base(itemId) { }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem {
        public int CurrencyAmount { get; }
        public string CurrencyItemId { get; }
        public MarketItem MarketItem { get; }
        public VirtualCurrencyPack(string itemId, int currencyAmount, string currencyItemId, MarketItem marketItem) : base(itemId) {
            CurrencyAmount = currencyAmount; CurrencyItemId = currencyItemId; MarketItem = marketItem;
        }
    }

    public interface IStoreAssets { VirtualCurrencyPack[] GetCurrencyPacks(); }

    public static class StoreEvents {
        public static Action OnSoomlaStoreInitialized = delegate { };
        public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
        public static Action<string> OnUnexpectedErrorInStore = delegate { };
    }

    public static class SoomlaStore {
        static IStoreAssets assets;
        internal static VirtualCurrencyPack[] Packs => assets?.GetCurrencyPacks() ?? new VirtualCurrencyPack[0];

        public static void Initialize(IStoreAssets storeAssets) {
            assets = storeAssets;
            StoreEvents.OnSoomlaStoreInitialized();
        }

        public static void RefreshMarketItemsDetails() {
            var items = new List<MarketItem>();
            foreach (var pack in Packs) items.Add(pack.MarketItem);
            StoreEvents.OnMarketItemsRefreshFinished(items);
        }

        public static void BuyMarketItem(string productId, string payload) {
            var pack = StoreInfo.GetPurchasableItemWithProductId(productId);
            if (pack == null) {
                StoreEvents.OnUnexpectedErrorInStore("No market item with product id " + productId);
                return;
            }
            StoreEvents.OnMarketPurchaseStarted(pack);
            StoreEvents.OnMarketPurchaseCancelled(pack);
        }

        /// <summary>
        /// These only log here; in the real plug-in they start and stop the in-app billing service.
        /// </summary>
        public static void StartIabServiceInBg() { Debug.Log("Soomla: IAB service started"); }
        public static void StopIabServiceInBg() { Debug.Log("Soomla: IAB service stopped"); }
    }

    public static class StoreInfo {
        public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId) {
            foreach (var pack in SoomlaStore.Packs)
                if (pack.MarketItem?.ProductId == productId) return pack;
            return null;
        }
    }

    public static class StoreInventory {
        static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

        public static void TakeItem(string itemId, int amount) {
            balances.TryGetValue(itemId, out int have);
            balances[itemId] = Math.Max(0, have - amount);
        }
    }
}
