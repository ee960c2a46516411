/*
 * Searches wanted lists through APIBase with the session's bearer token. The filters go as the
 * JSON body, and sorting and paging go as query values.
 */
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API.Enums.Wanted;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Wanted;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;

namespace Studio.NorveVik.API
{
    public interface IWantedListAPI
    {
        UniTask<WantedListSearchResult> SearchWantedListsAsync(WantedItemFilters filters, WantedItemSortType sortType, SortOrder sortOrder,
            int pageNumber, int pageSize);
    }

    /// <summary>
    /// Searches the signed-in user's wanted lists; null when the call fails.
    /// </summary>
    public class WantedListAPI : APIBase, IWantedListAPI
    {
        public WantedListAPI(IWantedListAPISettings settings, ISessionSettings session) : base(settings.BaseUrl, session) {}

        public UniTask<WantedListSearchResult> SearchWantedListsAsync(WantedItemFilters filters, WantedItemSortType sortType, SortOrder sortOrder,
            int pageNumber, int pageSize)
        {
            // All four query values are value types, so none is ever left out; the enums are sent
            // through ToString, which gives the member name rather than its number.
            return SendAsync<WantedListSearchResult>(HttpMethod.Post, "wanted/search", filters, ("sortType", sortType),
                ("sortOrder", sortOrder), ("page", pageNumber), ("pageSize", pageSize));
        }
    }
}
