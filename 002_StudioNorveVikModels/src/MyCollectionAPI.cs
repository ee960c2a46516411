/*
 * Client for the signed-in user's collection over APIBase. GetMyPartsAsync fetches the whole part
 * inventory and maps each record onto MyCollectionItem, while GetMyCollectionItemsAsync asks for
 * one sorted page of a chosen item type and takes the service's answer as the list. Only the paged
 * call is on IMyCollectionAPI, so code holding the interface cannot reach GetMyPartsAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Enums.MyCollection;
using Studio.NorveVik.Models.MyCollection;
using Studio.NorveVik.Settings;

namespace Studio.NorveVik
{
    public interface IMyCollectionAPI
    {
        UniTask<List<MyCollectionItem>> GetMyCollectionItemsAsync(BLItemType itemType, int pageNumber, int pageSize,
            MyCollectionSortType sortType, SortOrder sortOrder);
    }

    /// <summary>
    /// The signed-in user's collection; calls that fail return null.
    /// </summary>
    public class MyCollectionAPI : APIBase, IMyCollectionAPI
    {
        public MyCollectionAPI(MyCollectionAPISettings settings, ISessionSettings session) : base(settings.BaseUrl, session) {}

        /// <summary>
        /// Every part in the user's inventory, in the service's order.
        /// </summary>
        public async UniTask<List<MyCollectionItem>> GetMyPartsAsync()
        {
            var parts = await SendAsync<PartInfo[]>(HttpMethod.Get, "my-parts");
            // A failed request leaves parts null and the method returns null, not an empty list;
            // SequenceNumber is not filled and stays 0.
            return parts?.Select(p => new MyCollectionItem
            {
                ItemNumber = p.ItemNo, InventoryItemID = p.InvItemID, Quantity = p.InvQty, Color = p.InvColorID, UpdateTime = p.InvUpdateDate
            }).ToList();
        }

        public UniTask<List<MyCollectionItem>> GetMyCollectionItemsAsync(BLItemType itemType, int pageNumber, int pageSize,
            MyCollectionSortType sortType, SortOrder sortOrder)
        {
            return SendAsync<List<MyCollectionItem>>(HttpMethod.Get, "my-collection", null, ("itemType", itemType),
                ("page", pageNumber), ("pageSize", pageSize), ("sortType", sortType), ("sortOrder", sortOrder));
        }
    }
}
