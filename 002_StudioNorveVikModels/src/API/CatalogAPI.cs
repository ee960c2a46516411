/*
 * Two catalog lookups built on APIBase with the shared API key and no session. One fetches the
 * most-wanted sets page by page. The other fetches the relationships of given items, filtered by
 * relationship type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Interfaces;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Catalog;
using Studio.NorveVik.Settings.Interfaces;

namespace Studio.NorveVik.API
{
    public interface IRecommendationAPI
    {
        UniTask<List<RecommendedItem>> GetMostWantedSetsAsync(int pageNumber = 1, int pageSize = 20);
    }

    public interface IItemRelationshipAPI
    {
        UniTask<ItemRelationshipList[]> GetItemRelationshipsAsync(ItemRequest[] items, ItemRelationshipType[] types);
    }

    /// <summary>
    /// The sets wanted most across the service's users; null when the call fails.
    /// </summary>
    public class RecommendationAPI : APIBase, IRecommendationAPI
    {
        /// <summary>
        /// No session is passed, so requests carry the X-Api-Key header but never a bearer token.
        /// </summary>
        public RecommendationAPI(IRecommendationAPISettings settings, INorveVikSharedSettings sharedSettings) : base(settings.BaseUrl, null)
        {
            ApiKey = sharedSettings.ApiKey;
        }

        public UniTask<List<RecommendedItem>> GetMostWantedSetsAsync(int pageNumber = 1, int pageSize = 20)
        {
            // Paging goes as query values, e.g. the defaults give ?page=1&pageSize=20.
            return SendAsync<List<RecommendedItem>>(HttpMethod.Get, "recommendations/most-wanted-sets", null,
                ("page", pageNumber), ("pageSize", pageSize));
        }
    }

    /// <summary>
    /// Items related to the requested ones (alternates, counterparts, patterns …); null when the
    /// call fails.
    /// </summary>
    public class ItemRelationshipAPI : APIBase, IItemRelationshipAPI
    {
        public ItemRelationshipAPI(IItemRelationshipAPISettings settings, INorveVikSharedSettings sharedSettings) : base(settings.BaseUrl, null)
        {
            // The key is read once here, so a later change to the shared settings does not reach
            // this instance.
            ApiKey = sharedSettings.ApiKey;
        }

        public UniTask<ItemRelationshipList[]> GetItemRelationshipsAsync(ItemRequest[] items, ItemRelationshipType[] types)
        {
            // The items go as the JSON body, and the type names join into one comma-separated
            // types value, escaped by APIBase, e.g. types=A%2CB.
            return SendAsync<ItemRelationshipList[]>(HttpMethod.Post, "relationships", items, ("types", types.Select(t => t.Name)));
        }
    }
}
