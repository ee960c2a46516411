/*
 * My Likes tab: a virtual gallery list, an observable nullable model count and a load-more event.
 */
using System;
using Studio.NorveVik.Models.Gallery;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenMyLikesTabViewComponent
    {
        IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
        IObservableValue<int?> TotalModelCount { get; }

        event Action LoadMoreModelsRequested;
    }
}
