/*
 * Builds the store's currency packs from a CSV table with productId, coin and price columns. Each
 * pack uses its productId both as the item id and as the market product id, and grants that many
 * "coin".
 */
using System.Collections.Generic;
using System.Globalization;
using Soomla.Store;

public class CosmoIABAsset : IStoreAssets {
    VirtualCurrencyPack[] packs;

    public CosmoIABAsset(string resourcePath) {
        var list = new List<VirtualCurrencyPack>();
        string[] header;
        var rows = GlobalConfig.ReadTable(resourcePath, out header);
        // ReadTable gives every row all header keys, so once ContainsAll passes, the lookups below
        // cannot miss.
        if (rows != null && Common.ContainsAll(header, true, new string[] { "productId", "coin", "price" })) {
            foreach (var row in rows) {
                string id = row["productId"];
                double price;
                // An unreadable price leaves price at 0, and an unreadable coin count also becomes
                // 0.
                double.TryParse(row["price"], NumberStyles.Float, CultureInfo.InvariantCulture, out price);
                list.Add(new VirtualCurrencyPack(id, Common.IntParse(row["coin"]), "coin", new MarketItem(id, price)));
            }
        } else {
            Log.W("CosmoIABAsset: no packs read from " + resourcePath);
        }
        // Empty, never null, when the table is missing or its header lacks a column.
        packs = list.ToArray();
    }

    public VirtualCurrencyPack[] GetCurrencyPacks() {
        return packs;
    }
}
