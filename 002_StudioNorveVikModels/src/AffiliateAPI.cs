/*
 * Catalog queries to the affiliate service through APIBase. Each POSTs the requested items as the
 * JSON body and reads back an array. Options such as the subset flags and the VAT type travel as
 * query values appended by APIBase.
 */
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;

namespace Studio.NorveVik
{
    public interface IAffiliateAPI
    {
        UniTask<Subset[]> GetSubsetInfoAsync(ItemRequest[] items, bool includeSticker = false, bool includeMinifigures = false,
            bool includeSubsets = false, bool includeCounterpart = false);
        UniTask<ItemPhysicalInfo[]> GetItemsPhysicalDataAsync(ItemRequest[] items);
        UniTask<ItemKnownColors[]> GetKnownColorsAsync(ItemRequest[] items);
        UniTask<PriceGuide[]> GetPriceGuidesAsync(ColoredItem[] items, BLVATType vatType);
    }

    /// <summary>
    /// Catalog data of items: set inventories, weight and size, known colours and prices. Each call
    /// answers one entry per requested item, or null when it fails.
    /// </summary>
    public class AffiliateAPI : APIBase, IAffiliateAPI
    {
        /// <summary>
        /// No session is passed and no ApiKey is set, so requests carry neither the bearer nor the
        /// X-Api-Key header.
        /// </summary>
        public AffiliateAPI(AffiliateAPISettings settings) : base(settings.BaseUrl, null) {}

        public UniTask<Subset[]> GetSubsetInfoAsync(ItemRequest[] items, bool includeSticker = false, bool includeMinifigures = false,
            bool includeSubsets = false, bool includeCounterpart = false)
        {
            // All four flags are always sent, written by bool.ToString as "True" or "False", e.g.
            // includeSticker=False with the defaults.
            return SendAsync<Subset[]>(HttpMethod.Post, "subsets", items, ("includeSticker", includeSticker),
                ("includeMinifigures", includeMinifigures), ("includeSubsets", includeSubsets), ("includeCounterpart", includeCounterpart));
        }

        public UniTask<ItemPhysicalInfo[]> GetItemsPhysicalDataAsync(ItemRequest[] items)
        {
            // The items are the whole request; nothing is sent in the query.
            return SendAsync<ItemPhysicalInfo[]>(HttpMethod.Post, "items/physical", items);
        }

        public UniTask<ItemKnownColors[]> GetKnownColorsAsync(ItemRequest[] items)
        {
            return SendAsync<ItemKnownColors[]>(HttpMethod.Post, "items/known-colors", items);
        }

        public UniTask<PriceGuide[]> GetPriceGuidesAsync(ColoredItem[] items, BLVATType vatType)
        {
            // The VAT type is sent by its enum member name through ToString.
            return SendAsync<PriceGuide[]>(HttpMethod.Post, "price-guides", items, ("vatType", vatType));
        }
    }
}
