/*
 * Wraps the item list of a home-screen tab. The constructor first resolves the tagged element
 * references under the root. It then builds a wrapping virtual list inside the given scroll view,
 * using the gallery sizing and spacing that HomeScreenView shares. List items come from the
 * injected factory through CreateListViewItem.
 */
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
	public class HomeScreenMyStudioTabViewComponent : IHomeScreenMyStudioTabViewComponent
	{
		private readonly MyStudioItemViewComponent.Factory _myStudioItemFactory;

		public VisualElement RootElement { get; }

		[VisualElementReference]
		public VisualElement MyStudioModelList { get; private set; }

		public WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent> MyStudioItems { get; }
		IVirtualListViewComponent<IMyStudioItemViewComponent> IHomeScreenMyStudioTabViewComponent.MyStudioItems => MyStudioItems;

		public HomeScreenMyStudioTabViewComponent(VisualElement rootElement, ScrollView scrollView, MyStudioItemViewComponent.Factory myStudioItemFactory)
		{
			RootElement = rootElement;
			this._myStudioItemFactory = myStudioItemFactory;
			// This must run before the list is built. MyStudioModelList is marked for this lookup,
			// has no other assignment here, and is passed to the list as its container.
			this.GetVisualElementReferences(rootElement);

			MyStudioItems = new WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent>(
				scrollView,
				MyStudioModelList,
				HomeScreenView.GalleryItemSizing,
				HomeScreenView.GalleryItemSpacingVector,
				CreateListViewItem);
		}

		/// <summary>
		/// Item creator handed to the list. Each call returns a new item built from default
		/// InitializationData.
		/// </summary>
		private MyStudioItemViewComponent CreateListViewItem()
		{
			return _myStudioItemFactory.Create(new IMyStudioItemViewComponent.InitializationData());
		}
	}
}
