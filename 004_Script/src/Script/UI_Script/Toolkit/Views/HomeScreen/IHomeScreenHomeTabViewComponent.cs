/*
 * Home tab view made of a tutorial banner and list components for staff picks, recent files, liked
 * items, featured items and LEGO sets. Each list is built from its own InitializationData type. It
 * also exposes a settable scroll position, section visibility flags and view-more events.
 */
using System;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenHomeTabViewComponent
    {
        ITutorialBannerViewComponent TutorialBannerViewComponent { get; }
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> StaffPickItems { get; }
        IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent> RecentFileItems { get; }
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> LikedItems { get; }
        IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> FeaturedItems { get; }
        IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> LEGOSetItems { get; }

        float ScrollPosition { get; set; }

        /// <summary>
        /// Each Show flag toggles one optional section; recent files have no such flag.
        /// </summary>
        bool ShowLikedItems { get; set; }
        bool ShowStaffPicks { get; set; }
        bool ShowFeaturedItems { get; set; }
        bool ShowLEGOSetItems { get; set; }

        event Action ViewMoreStaffPicksButtonPressed;
        event Action ViewMoreLikedItemsButtonPressed;
        event Action ViewMoreLEGOSetsButtonPressed;
    }
}
