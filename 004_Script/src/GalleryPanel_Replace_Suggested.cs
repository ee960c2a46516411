/*
 * Shows suggested replacement parts as a scrolling grid of rendered thumbnails, reusing a small
 * pool of grid children instead of one per item. A background thread waits until 200 ms after the
 * last search keyword change, then refreshes the candidate bucket. Events and the thread only set
 * dirty flags, and Update consumes them on the main thread in a fixed order: reinitialise sizes,
 * react to panel resizes, rebuild the index maps, resize the pool, lay out the visible range, then
 * render thumbnails. Grid children and texture2dList stay parallel by index. cameraTransformMap
 * keeps one render camera state per item so a thumbnail is only redrawn when marked changed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Thread = System.Threading.Thread;
using Script.Supports;
using Zenject;


public class GalleryPanel_Replace_Suggested : MonoBehaviour
{
	private BrickPalette _brickPaletteInstance;

	private IBuildingPalettePanel _buildingPalettePanel;

	[SerializeField, Tooltip("Prefab for Texture Brick Replace")]
	private GameObject _texturePrefab;

	public MonoBehaviour BuildingPalettePanel_Mono;

	/// <summary>
	/// Grid cell index to candidate item, filled in bucket order by prepareBucketItemMap; a missing
	/// index means an empty cell.
	/// </summary>
	private Dictionary<int, BucketItem> indexToBucketItemMap = new Dictionary<int, BucketItem>();

	/// <summary>
	/// Extra vertical pixel offset per cell index, added to the row position in repositionTextures.
	/// </summary>
	private Dictionary<int, int> indexToYOffsetMap = new Dictionary<int, int>();

	/// <summary>
	/// The three flags below are set by events and cleared by Update once the matching work is
	/// done.
	/// </summary>
	private bool isNeedReInit = true;

	private bool isNeedReposition = true;

	private bool isNeedResetScrollPos = true;

	/// <summary>
	/// Camera state returned by the first render of each item; setting isChanged on an entry forces
	/// that thumbnail to be rendered again.
	/// </summary>
	private Dictionary<BucketItem, CameraControlInfo> cameraTransformMap;

	private Bucket candidatesBucket;

	public Texture2D defaultTextureForLoading;

	private bool isNeedToUpdateChildOfGridForBrickTexture = false;

	private List<Transform> m_childListForBrickTexture;

	private bool m_isNeedUpdateBuildingPaletteSizeChanged;

	/// <summary>
	/// Fallback Y offset used when an index has no entry in indexToYOffsetMap.
	/// </summary>
	private int m_LastOffset;

	/// <summary>
	/// Side length in pixels of each square cell; replaced from preferences in Start, OnEnable and
	/// OnItemSizeChanged.
	/// </summary>
	private int mItemWidth = 64;

	private bool mIsNeedtoUpdateSearch;

	private float mTotalHeight;

	/// <summary>
	/// Number of pooled grid children and textures that currently exist.
	/// </summary>
	private int numOfImage;



	/// <summary>
	/// Candidate count rounded up to whole rows, so trailing cells of the last row are counted but
	/// hidden.
	/// </summary>
	private int numOfItem;

	private string noSearchResult = "There are no candidates that match your search. Want to [url=1][42C0FB]find a replacement from the all parts palette?[-][/url]";

	/// <summary>
	/// Visible index range from the last layout; -1 forces the next layout to run.
	/// </summary>
	private int prevEndIndex = -1;

	private int prevStartIndex = -1;

	/// <summary>
	/// Time on sw of the last keyword change, read by the search thread to delay searching.
	/// </summary>
	private long prevSearchTime;

	private Stopwatch sw = Stopwatch.StartNew();

	private UIWidget scrollViewWidget;

	public CollapsableWidget Suggested_CollabsableWidget;

	public SBTabControl Suggested_TabControl;



	private List<Texture2D> texture2dList;

	private Thread threadForSearch;

	private UILabel uiDescription;

	private UISprite uiDescription_icon;

	private UILabel uiDescription_title;

	private UIWidget uiDescriptionArea;

	private UIGrid uiGridForBrickTexture;

	private UIPanel uiPanel;

	private UIScrollView uiScrollView;

	private UIScrollBar verticalScrollBar;

	private ReplaceManager _replaceManager;
	private BelleMex _belleMex;
	private BrickTexture_Replace_Factory _brickTextureReplaceFactory;
	private IColorLibrary _colorLibrary;

	private int ItemWidth => mItemWidth;

	public Bucket Bucket => candidatesBucket;

	/// <summary>
	/// Re-reads the grid's children only when the pool has changed size, otherwise returns the
	/// cached list.
	/// </summary>
	private List<Transform> ChildListOfGridForBrickTexture
	{
		get
		{
			if (m_childListForBrickTexture == null || isNeedToUpdateChildOfGridForBrickTexture)
			{
				m_childListForBrickTexture = uiGridForBrickTexture.GetChildList();
				isNeedToUpdateChildOfGridForBrickTexture = false;
			}

			return m_childListForBrickTexture;
		}
	}

	/// <summary>
	/// With 10 items and 4 columns, indices 0 to 9 get items and numOfItem becomes ceil(10 / 4) * 4
	/// = 12.
	/// </summary>
	private void prepareBucketItemMap()
	{
		if (uiPanel == null)
			return;

		indexToBucketItemMap.Clear();
		indexToYOffsetMap.Clear();

		m_LastOffset = 0;

		int column = getNumOfColumn();

		int accumOfCurItem = 0; //numOfItems in Category
		int offsetToBucketItem = 0;

		for (int i = 0; i < Bucket.CachedBucketItemList.Count; i++)
		{
			indexToBucketItemMap.Add(accumOfCurItem + i, Bucket.CachedBucketItemList[i]);
			indexToYOffsetMap.Add(accumOfCurItem + i, offsetToBucketItem);
		}

		accumOfCurItem += Mathf.CeilToInt((float) Bucket.CachedBucketItemList.Count / column) * column;


		m_LastOffset = offsetToBucketItem;

		numOfItem = accumOfCurItem;
	}

	/// <summary>
	/// Keeps one child per visible row plus two spare rows, capped at numOfItem. With a 300 px
	/// view, 64 px cells and 4 columns: ceil(300 / 64) = 5 rows, so (5 + 2) * 4 = 28 children.
	/// </summary>
	private void prepareTextures()
	{
		if (uiPanel == null || uiGridForBrickTexture == null) return;
		int column = getNumOfColumn();
		int row = Mathf.CeilToInt((float) scrollViewWidget.height / ItemWidth);
		if(row < 1) row = 1;
		int requiredCount = (row + 2) * column;
		requiredCount = Mathf.Min(requiredCount, numOfItem);

		// when the parts palette has been changed, the previously displayed range is no longer valid
		prevStartIndex = -1;
		prevEndIndex = -1;

		if (numOfImage == requiredCount)
			return; // no need to adjust numOfImage

		isNeedToUpdateChildOfGridForBrickTexture = true;
		if (numOfImage > requiredCount)
		{
			for (int i = requiredCount; i < numOfImage; i++)
			{

				// Always removes at requiredCount because each removal shifts the later entries
				// down, so the list and the grid shrink from the same position.
				Destroy(texture2dList[requiredCount]);
				texture2dList.RemoveAt(requiredCount);
				DestroyImmediate(uiGridForBrickTexture.GetChild(requiredCount).gameObject); // controls hierarchical structure in UI.so should be destroyed immediately
			}
		}
		else
		{
			for (int i = numOfImage; i < requiredCount; i++)
			{
				GameObject curObject = _brickTextureReplaceFactory.Create(_texturePrefab).gameObject;
				curObject.transform.SetParent(uiGridForBrickTexture.transform);
				curObject.name = i.ToString(); // UIGrid sorts childeren by name
				var widget = curObject.GetComponent<UITexture>();
				if (widget != null)
				{
					widget.mainTexture = null;
					curObject.transform.localScale = Vector3.one;
					curObject.transform.position = Vector3.zero;
					widget.depth = 1; // UIGrid uses only children that have same depth
					// The Desc child is shown only when cells are at least 96 px wide;
					// resizeTexture applies the same rule.
					if (ItemWidth < 96)
						curObject.transform.Find("Desc").gameObject.SetActive(false);
					else
						curObject.transform.Find("Desc").gameObject.SetActive(true);
				}
				else
				{
					UnityEngine.Debug.LogError(name + " is missing a UITexture component");
				}

				var UI_widget = curObject.GetComponent<UIWidget>();
				if (UI_widget != null)
				{
					UI_widget.width = ItemWidth;
					UI_widget.height = ItemWidth;
					UI_widget.UpdateAnchors();
					// One texture per child keeps texture2dList index-aligned with the grid
					// children.
					texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
				}
				else
				{
					UnityEngine.Debug.LogError(name + " is missing a UIWidget component");
				}
			}
		}

		numOfImage = requiredCount;
	}

	/// <summary>
	/// Sizes the scroll bar, works out which item indices are visible from the clip offset, and
	/// assigns each pooled child an item and a rectangle, wrapping children past either end of the
	/// range to the other side.
	/// </summary>
	private void repositionTextures() // need to update the displayed textures even if grid is resized
	{
		if (uiPanel == null || uiGridForBrickTexture == null)
			return;

		int column = getNumOfColumn();
		int row = Mathf.CeilToInt((float) scrollViewWidget.height / ItemWidth);

		int rowCount = Mathf.FloorToInt((float) (scrollViewWidget.height) / ItemWidth);

		if(column < 1) column = 1;
		int curY = 0;
		if (!indexToYOffsetMap.TryGetValue(numOfItem - 1, out int lastOffsetY))
		{
			lastOffsetY = m_LastOffset;
		}
		// With 12 items, 4 columns and 64 px cells (no offset) the content is 12 / 4 * 64 = 192 px
		// tall.
		mTotalHeight = numOfItem * 1f / column * ItemWidth + lastOffsetY;

		// The bar size is the visible share of the content, at least 0.05; a 300 px view over 192
		// px content gives more than 1, which hides the bar below.
		verticalScrollBar.barSize = Mathf.Max(scrollViewWidget.height / mTotalHeight, 0.05f);
		// When the content is no taller than the view there is nothing to scroll, so the value is 0.
		float scrollableHeight = mTotalHeight - scrollViewWidget.height;
		verticalScrollBar.value = scrollableHeight > 0f ? -uiPanel.clipOffset.y / scrollableHeight : 0f; // clipOffset.y is negative value, so put '-'
		if (verticalScrollBar.barSize > 0.9999999f)
		{
			verticalScrollBar.gameObject.SetActive(false);
		}
		else
		{
			verticalScrollBar.gameObject.SetActive(true);
		}

		Vector2 uiPosition = uiGridForBrickTexture.transform.localPosition;
		uiPosition.y = scrollViewWidget.height / 2;
		uiGridForBrickTexture.transform.localPosition = uiPosition;
		uiPosition.y = scrollViewWidget.height / 2;

		int current_start = 0;
		int current_end = 0;

		// With no items the scroll bar is still updated, but no children are touched.
		if (numOfItem == 0)
			return;

		curY = 0;
		// Two passes: the first estimates the start index with no Y offset, the second subtracts
		// the offset stored for that estimate.
		for (int i = 0; i < 2; i++)
		{
			// Integer division rounds to whole rows: clipOffset.y -200, 64 px cells and 4 columns
			// give 200 / 64 = 3 rows, so index 12.
			current_start = (int) (-uiPanel.clipOffset.y - curY) / ItemWidth * column;
			current_start = Mathf.Max(current_start, 0);
			if (!indexToYOffsetMap.TryGetValue(current_start, out curY))
			{
				curY = m_LastOffset;
			}
		}

		current_start = (int)(- uiPanel.clipOffset.y - curY) / ItemWidth * column;
		current_start = Mathf.Max(current_start, 0);
		// The end spans the visible rows, limited by the last item and by the pool size.
		current_end = current_start + row * column - 1;
		current_end = Mathf.Min(current_end, numOfItem - 1, current_start + numOfImage - 1);

		//same as the prvious range
		if (prevStartIndex == current_start && prevEndIndex == current_end)
		{
			return;
		}
		prevStartIndex = current_start;
		prevEndIndex = current_end;

		//standard to get objectIndex from Item
		int startOfLine = current_start / numOfImage * numOfImage;
		int dx = -scrollViewWidget.width / 2 + ItemWidth / 2;
		int dy = scrollViewWidget.height / 2 - ItemWidth / 2;
		dx = 4;
		dy = -4;
		List<Transform> srcList = ChildListOfGridForBrickTexture;
		// Each child shows startOfLine + i, moved by one pool length when it is over a row outside
		// the visible range. With start 36, end 55, 4 columns and 28 children, child 0 (index 28)
		// moves to 56, the row just below the view.
		for (int i = numOfImage - 1; i >= 0; --i)
		{
			var textureComponent = srcList[i].GetComponent<UITexture>();
			var cameraInfoComponent = textureComponent.GetComponent<IBrickTexture>();

			int Y = 0;
			int X = 0;

			int walef = (startOfLine + i);
			if (walef < current_start - column && walef + numOfImage < numOfItem)
			{
				walef += numOfImage;
			}
			else if (walef > current_end + column && walef - numOfImage >= 0)
			{
				walef -= numOfImage;
			}
			Y = (int)(walef / column);
			X = walef % column;
			if (indexToYOffsetMap.TryGetValue(walef, out int CategoryNumOfTemp))
			{
				dy = -CategoryNumOfTemp - 4;
			}
			else
			{
				dy = -m_LastOffset - 4;
			}

			// Cells without an item are hidden and their BucketItem cleared, so
			// UpdateBrickTextures drops their texture.
			if (indexToBucketItemMap.TryGetValue(walef, out BucketItem currentItem))
			{
				textureComponent.gameObject.SetActive(true);
				cameraInfoComponent.CurrentPalette = _buildingPalettePanel.BrickPaletteInstance;
				cameraInfoComponent.BucketItem = currentItem;
			}
			else
			{
				cameraInfoComponent.BucketItem = null;
				textureComponent.gameObject.SetActive(false);
			}

			// Cells are laid out downward from the grid's top edge, which was placed at half the
			// view height above.
			textureComponent.SetRect(X * (ItemWidth) + dx,
				- Y * ItemWidth - ItemWidth + dy, ItemWidth, ItemWidth);

			if (cameraInfoComponent.BucketItem != null)
			{
				ModelLibrary.Instance.IsModelOptimized(cameraInfoComponent.BucketItem.ModelFileName);
			}

		}
		// When the content fits in the view, scrolling is reset to the top.
		if (mTotalHeight < scrollViewWidget.height)
		{
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1f;
			verticalScrollBar.value = 0;
		}
		uiScrollView.InvalidateBounds();
	}

	/// <summary>
	/// Momentum scrolling only requests a new layout; Update does the work.
	/// </summary>
	private void OnScrollViewMove()
	{
		isNeedReposition = true;
	}

	private void UpdateAnchors()
	{
		if (BuildingPalettePanel.Current == null)
		{
			return;
		}

		if (uiGridForBrickTexture == null)
			return;

		uiGridForBrickTexture.transform.localPosition = new Vector2(-uiPanel.width / 2f, uiPanel.height / 2f);
		isNeedReposition = true;
	}

	/// <summary>
	/// Only while the right button alone is held over a pressed thumbnail with an item, and no tag
	/// filter is active, is the mouse delta forwarded to that item's camera state.
	/// </summary>
	private void OnMouseMove(Vector2 delta)
	{
		if (Input.GetMouseButton(0)) return;
		if (Input.GetMouseButton(2)) return;

		if (!Input.GetMouseButton(1)) return;
		if (UICamera.filterEventNotifyByTag.Count != 0) return;
		Collider collider = UICamera.lastHit.collider;

		if (collider != null)
		{
			UITexture uiTexture = collider.gameObject.GetComponent<UITexture>();
			if (uiTexture != null)
			{
				if (!UICamera.IsPressed(collider.gameObject))
				{
					return;
				}

				IBrickTexture brickTexture = collider.gameObject.GetComponent<IBrickTexture>();
				BucketItem bucket = brickTexture.BucketItem;
				if (bucket == null)
				{
					return;
				}
				if (cameraTransformMap.TryGetValue(bucket, out CameraControlInfo bucketCameraControlInfo))
				{
					bucketCameraControlInfo.OnMouseMove(delta);
				}
			}
		}
	}

	/// <summary>
	/// Requires child objects Grid and DescriptionArea (with Description, Title and Icon), and a
	/// sibling OverlayPanelForScrollBar with a Scrollbar; any missing one makes the chained calls
	/// throw.
	/// </summary>
	private void getComponents()
	{
		uiGridForBrickTexture = transform.Find("Grid").GetComponent<UIGrid>();
		uiPanel = transform.GetComponent<UIPanel>();
		scrollViewWidget = uiPanel.GetComponentInParent<UIWidget>();
		uiScrollView = transform.GetComponent<UIScrollView>();

		verticalScrollBar = transform.parent.Find("OverlayPanelForScrollBar").Find("Scrollbar").GetComponent<UIScrollBar>();

		uiDescriptionArea = transform.Find("DescriptionArea").GetComponent<UIWidget>();
		uiDescription = uiDescriptionArea.transform.Find("Description").GetComponent<UILabel>();
		uiDescription_title = uiDescriptionArea.transform.Find("Title").GetComponent<UILabel>();
		uiDescription_icon = uiDescriptionArea.transform.Find("Icon").GetComponent<UISprite>();

		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			uiScrollView.scrollWheelFactor = 0.5f;
		}
	}

	/// <summary>
	/// Must run after getComponents and after _buildingPalettePanel is set, since it subscribes to
	/// the scroll bar, description label and palette panel.
	/// </summary>
	private void initEventHanlder()
	{
		UICamera.onMouseMove += OnMouseMove;
		GetComponent<UIScrollView>().onMomentumMove += OnScrollViewMove;

		_buildingPalettePanel.onSearchKeywordChanged += OnSearchKeywordChanged;

		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth += OnItemSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged += HandleOutlineEdgeChanged;
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged += HandleRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged += OnBuildingPaletteSizeChanged;
		BuildingPalettePanel.onChangedPanelSize += OnBuildingPaletteSizeChanged;

		// Moving the scroll bar scrolls the panel through
		// UpdateUIPanelTransformBasedOnScrollBarPosition.
		EventDelegate.Add(verticalScrollBar.onChange, UpdateUIPanelTransformBasedOnScrollBarPosition);

		// Only a click on a link in the no-result text acts: it collapses the widget if one is
		// set, otherwise switches the tab control to tab 1.
		uiDescription.GetComponent<UIEventListener>().onClick += delegate
		{
			if (!string.IsNullOrEmpty(uiDescription.GetUrlAtPosition(UICamera.lastWorldPosition)))
			{
				if (Suggested_CollabsableWidget != null) Suggested_CollabsableWidget.OnClickCollapseButton();
				else if (Suggested_TabControl != null) Suggested_TabControl.SetActiveTab(1);
			}
		};
	}

	/// <summary>
	/// Whole cells that fit across the view, at least 1; a 260 px view with 64 px cells gives 4.
	/// </summary>
	private int getNumOfColumn()
	{
		int column = scrollViewWidget.width / ItemWidth;
		if(column < 1) column = 1;
		return column;
	}
    /// <summary>
    /// Zenject supplies the managers, factory and color library used by Update and prepareTextures.
    /// </summary>
    [Inject]
    public void Init(
	    ReplaceManager replaceManager,
	    BelleMex belleMex,
	    BrickTexture_Replace_Factory brickTextureReplaceFactory, 
	    IColorLibrary colorLibrary
	    )
    { 
        _replaceManager = replaceManager; 
        _belleMex = belleMex;
        _brickTextureReplaceFactory = brickTextureReplaceFactory;
        _colorLibrary = colorLibrary;
    }

	private void Start()
	{
		_buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
		cameraTransformMap = new Dictionary<BucketItem, CameraControlInfo>();
		texture2dList = new List<Texture2D>();

		getComponents();
		initEventHanlder();

		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
		// OnEnable runs before Start and may already have started the thread, so a second one is
		// not created.
		if (threadForSearch == null)
		{
			threadForSearch = new Thread(threadWorkForSearch);
			threadForSearch.Start();
		}
	}

	private void OnEnable()
	{
		if (threadForSearch == null)
		{
			threadForSearch = new Thread(threadWorkForSearch);
			threadForSearch.Start();
		}
		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
	}

	/// <summary>
	/// Stops the search thread; OnEnable starts a new one when the panel is enabled again.
	/// </summary>
	private void OnDisable()
	{
		try
		{
			if (threadForSearch != null)
			{
				threadForSearch.Abort();
			}
			threadForSearch = null;
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	public void OnBuildingPaletteSizeChanged()
	{
		m_isNeedUpdateBuildingPaletteSizeChanged = true;
		isNeedReposition = true;
	}

	private void HandleOutlineEdgeChanged(bool prevValue, bool newValue)
	{
		ResetThumbnailsCameraInfo();
	}

	private void HandleRenderingQualityChanged(int prevValue, int newValue)
	{
		ResetThumbnailsCameraInfo();
	}

	/// <summary>
	/// Marks every cached camera state changed so all visible thumbnails are rendered again.
	/// </summary>
	private void ResetThumbnailsCameraInfo()
	{
		foreach (CameraControlInfo info in cameraTransformMap.Values)
			info.isChanged = true;
	}

	/// <summary>
	/// A new cell size needs the pool resized and the scroll reset, done by the reinit block in
	/// Update.
	/// </summary>
	private void OnItemSizeChanged()
	{
		mItemWidth = Preferences.Instance.BelleMexConfig.BuildingPaletteTextureWidth;
		isNeedReInit = true;
	}

	private void OnBucketUpdated()
	{
		isNeedReposition = true;
	}

	private void OnSearchKeywordChanged()
	{
		prevSearchTime = sw.ElapsedMilliseconds;
		mIsNeedtoUpdateSearch = true;
	}

	/// <summary>
	/// Runs the search once at least 200 ms have passed since the last keyword change: a change at
	/// 1000 ms is searched at 1200 ms or later. The flag is cleared before searching, so a change
	/// during the search triggers another one.
	/// </summary>
	private void threadWorkForSearch()
	{
		while (true)
		{
			if (!mIsNeedtoUpdateSearch)
			{
				Thread.Sleep(50);
				continue;
			}

			if (sw.ElapsedMilliseconds - prevSearchTime < 200)
			{
				continue;
			}

			if (candidatesBucket != null)
			{
				try
				{
					mIsNeedtoUpdateSearch = false;
					candidatesBucket.getBucketItemList(_buildingPalettePanel.SearchKeyword);
					candidatesBucket.NotifyOnChanged();
				}
				catch (System.Exception) { }
			}
		}
	}

	private void OnSearchResultChanged()
	{
		isNeedReposition = true;
		isNeedResetScrollPos = true;
	}

	/// <summary>
	/// Destroys every texture and recreates one per child at the current cell size, also resizing
	/// each child's widget and collider.
	/// </summary>
	private void resizeTexture()
	{
		foreach (Texture2D texture in texture2dList)
		{
			Destroy(texture);
		}

		texture2dList.Clear();

		var childList = ChildListOfGridForBrickTexture;
		for (int i = 0; i < numOfImage; i++)
		{
			var currentComponent = childList[i].GetComponent<UITexture>();

			if(ItemWidth < 96 )
				currentComponent.transform.Find("Desc").gameObject.SetActive(false);
			else
				currentComponent.transform.Find("Desc").gameObject.SetActive(true);

			UIWidget widget = currentComponent.GetComponent<UIWidget>();
			widget.width = ItemWidth;
			widget.height = ItemWidth;
			currentComponent.GetComponent<IBrickTexture>().UpdateSize();
			widget.ResizeCollider();
			currentComponent.mainTexture = null;
			texture2dList.Add(new Texture2D(ItemWidth, ItemWidth));
		}
	}

	/// <summary>
	/// The description area with the no-result text is shown only when there are no items, and
	/// hidden otherwise.
	/// </summary>
	private void UpdateDescriptionAndLayout()
	{
		bool enableDescription = false;
		if (numOfItem == 0)
		{
			uiDescription_title.text = "";
			uiDescription.text = noSearchResult;
			uiDescription_icon.spriteName = "transparent";
			uiDescriptionArea.UpdateAnchors();
			enableDescription = true;
		}

		uiDescriptionArea.gameObject.SetActive(enableDescription);
	}

	private void Update()
	{
        // Nothing happens until the color library is loaded, because rendering needs part colors.
        if (!_colorLibrary.IsLoaded) { return; }

		// The bucket is fetched on the first frame after loading, and its change event then drives
		// layouts.
		if (candidatesBucket == null)
		{
			candidatesBucket = _replaceManager.Suggested.RootBucket;
			candidatesBucket.onChange += OnBucketUpdated;
		}

		// When the selection's suggestions are prepared, the search box is searched with an empty
		// keyword.
		if (_replaceManager.PrepareSuggestedForSelectedParts())
		{
			SearchBox.Current.Search("");
		}

		if (isNeedReInit)
		{
			isNeedReInit = false;

			resizeTexture();
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1f;
			verticalScrollBar.value = 0f;

			foreach (var cameraInfo in cameraTransformMap.Values)
			{
				if (cameraInfo != null)
				{
					cameraInfo.isChanged = true;
				}
			}

			if (candidatesBucket != null && candidatesBucket.IsLoaded)
			{
				candidatesBucket.onChange += OnBucketUpdated;
				uiPanel.transform.localPosition = Vector3.zero;
				uiPanel.clipOffset = Vector2.zero;
			}
			isNeedReposition = true;
		}

		if (m_isNeedUpdateBuildingPaletteSizeChanged)
		{
			m_isNeedUpdateBuildingPaletteSizeChanged = false;
			UpdateUIPanelTransformBasedOnScrollBarPosition();
			UpdateDescriptionAndLayout();
			uiGridForBrickTexture.GetComponent<UIWidget>().UpdateAnchors();
		}
		
		// Order matters: the map sets numOfItem for prepareTextures, which sets numOfImage and
		// resets the previous range for repositionTextures.
		if (isNeedReposition)
		{
			isNeedReposition = false;

			prepareBucketItemMap();
			prepareTextures();
			repositionTextures();
			UpdateDescriptionAndLayout();
		}

		if (isNeedResetScrollPos) // if current palette has been changed, scroll to top
		{
			isNeedResetScrollPos = false;
			verticalScrollBar.value = 0;
		}

		UpdateBrickTextures();
	}

	/// <summary>
	/// Renders a child's thumbnail only when its item has no camera state, the state is marked
	/// changed, or the child asks for a redraw. Models not yet optimised show the loading texture
	/// and are retried next frame, since no flag is cleared.
	/// </summary>
	private void UpdateBrickTextures() // need to update the displayed textures
	{
		GameObject currentItem = null;
		UITexture uiTexture;
		BucketItem currentBrick;
		CameraControlInfo cameraInfo = null;
		IBrickTexture brickTextureInfo;
		Texture2D texture2D;

		var ChildList = ChildListOfGridForBrickTexture;
		bool isNeedToCreatCamera = true;
		for (int i = 0; i < numOfImage; i++)
		{
			cameraInfo = null;
			currentItem = ChildList[i].gameObject;
			brickTextureInfo = currentItem.GetComponent<IBrickTexture>();
			uiTexture = currentItem.GetComponent<UITexture>();
			currentBrick = brickTextureInfo.BucketItem;
			if (currentBrick == null)
			{
				uiTexture.mainTexture = null;
			}
			else
			{
				cameraTransformMap.TryGetValue(currentBrick, out cameraInfo);

				if (cameraInfo == null || cameraInfo.isChanged || brickTextureInfo.IsNeedReDraw)
				{
                    if (ModelLibrary.Instance.IsModelOptimized(currentBrick.ModelFileName) == false)
                    {
                        uiTexture.mainTexture = defaultTextureForLoading;
                        continue;
                    }

                    texture2D = texture2dList[i];

                    LDrawPart part = new LDrawPart();
                    part.PartName = currentBrick.ModelFileName;
                    // Color code 16 takes the building palette's color instead of the item's own.
                    if (currentBrick.ColorCode == 16)
                    {
                        part.ColorCode = _belleMex.BuildingPaletteColor.LDrawColorCode;
                    }
                    else
                    {
                        part.ColorCode = currentBrick.ColorCode;
                    }

                    part.Model =
	                    ModelLibrary.Instance.getModelForFileName(currentBrick.ModelFileName);

                    // The first render's returned camera state is cached for the item; later
                    // renders pass the cached state in.
                    if (cameraInfo == null)
                    {
                        cameraTransformMap[currentBrick] = RenderTextureWorld.Current.RenderGameWorldToRenderTexture(part, cameraInfo, texture2D, isNeedToCreatCamera);
                    }
                    else
                    {
                        RenderTextureWorld.Current.RenderGameWorldToRenderTexture(part, cameraInfo, texture2D, isNeedToCreatCamera);
                    }

                    // The child's texture at the same index receives the render, so no new texture
                    // is made per frame.
                    uiTexture.mainTexture = texture2D;
                    currentItem.name = currentBrick.ModelFileName;
                    brickTextureInfo.CurrentPalette = _buildingPalettePanel.BrickPaletteInstance;
                    brickTextureInfo.BucketItem = currentBrick;
                    brickTextureInfo.IsNeedReDraw = false;
                }
			}
		}
	}

	/// <summary>
	/// Turns the scroll bar value into a clip offset: value 0.5 over 500 px content in a 300 px
	/// view gives clipOffset.y -100 and panel Y 100.
	/// </summary>
	private void UpdateUIPanelTransformBasedOnScrollBarPosition()
	{
		uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (mTotalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0f);
		isNeedReposition = true;
	}

	/// <summary>
	/// Clearing the cache makes every visible thumbnail render again with fresh camera state.
	/// </summary>
	public void ReDraw()
	{
		cameraTransformMap.Clear();
	}

	/// <summary>
	/// Unsubscribes from the singletons and static events so they do not call into a destroyed
	/// panel, and stops the search thread.
	/// </summary>
	public void OnDestroy()
	{
		if (_buildingPalettePanel != null)
		{
			_buildingPalettePanel.onSearchKeywordChanged -= OnSearchKeywordChanged;
		}

		UICamera.onMouseMove -= OnMouseMove;

		Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteTextureWidth -= OnItemSizeChanged;
		Preferences.Instance.Appearance.OutlineEdge.ValueChanged -= HandleOutlineEdgeChanged;
		Preferences.Instance.Appearance.RenderingQuality.ValueChanged -= HandleRenderingQualityChanged;
		Preferences.Instance.LayoutInfo.onBuildingPalettePanelExpandingStateChanged -= OnBuildingPaletteSizeChanged;
		BuildingPalettePanel.onChangedPanelSize -= OnBuildingPaletteSizeChanged;

		if (candidatesBucket != null)
		{
			candidatesBucket.onChange -= OnBucketUpdated;
		}
		if (threadForSearch != null)
		{
			threadForSearch.Abort();
			threadForSearch = null;
		}

	}
}
