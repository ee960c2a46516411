/*
 * Drives the home screen's scrolling grid of model thumbnails with a fixed pool of recycled grid
 * items rather than one item per model. Search, filter, refresh, scroll and layout events mostly
 * just raise the isNeedReInit or isNeedReposition flags. Update polls those flags each frame and
 * waits until GalleryItemManager reports the list for the current mode ready. It then rebuilds the
 * model count, resizes the item pool and assigns model indices to pooled items by scroll position.
 * Last, it fills in thumbnails as pages and images arrive. The scroll bar value sets the panel
 * clip offset, and repositionTextures reads that offset back to find the visible index range.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;
using Script.Services;
using UnityEngine;
using Zenject;
using Script.Preference;
using Script.StudioZenject.Signals;

/// <summary>
/// 首页，展示了模型的图片列表
/// </summary>
public class HomeScreen_ScrollView : MonoBehaviour
{
    /// <summary>
    /// 收到模型数量的回调函数
    /// </summary>
    /// <param name="numOfModels">模型数量</param>
    public delegate void IntDelegate(int numOfModels);

    /// <summary>
    /// Models per page requested from GalleryItemManager; UpdateModelTextures uses it to split a
    /// model index into a 1-based page number and an offset within that page.
    /// </summary>
    private const int _modelPageSize = 50;
    /// <summary>
    /// Static, so all instances share the same subscribers; it is invoked with the total model
    /// count each time the index map is rebuilt.
    /// </summary>
    public static IntDelegate onNumOfModelChanged = null;

    private PriviNexLoginDialogService _priviNexLoginDialogService;
    private IPriviNexLoginService _priviNexLoginService;
    private PriviNexManager _priviNexManager;

    private IHomeScreenGalleryPreferences _homeScreenGalleryPreferences;
    private SignalBus _signalBus;
    /// <summary>
    /// Whether the gallery is expanded to full height; its ValueChanged event re-runs the layout,
    /// and the expand tabs toggle it.
    /// </summary>
    private readonly Script.UI_Script.Toolkit.Views.ObservableValue<bool> _isGalleryExpanded = new();

    /// <summary>
    /// 模型的索引号与模型图片和基础信息对象的映射字典
    /// </summary>
    private Dictionary<int, StudioModelInfo> indexToStudioModelInfoDic = new Dictionary<int, StudioModelInfo>();
    /// <summary>
    /// Starts true, so the first frame on which the list is ready builds the grid; search, filter,
    /// mode and refresh changes set it again.
    /// </summary>
    private bool isNeedReInit = true;

    /// <summary>
    /// Raised by scrolling, layout and scroll bar changes; Update then resizes the pool and
    /// reassigns indices.
    /// </summary>
    private bool isNeedReposition = true;
    /// <summary>
    /// Makes Update set the scroll bar back to zero once, on the first ready frame.
    /// </summary>
    private bool isNeedResetScrollPos = true;

    /// <summary>
    /// 模型的搜索关键词
    /// </summary>
    private string m_LastSearchKeyword = "";
    private HomeScreen_ModelTexture_Factory _modelTextureFactory;

    /// <summary>
    ///     上次最后一个能见到的索引
    /// </summary>
    private int prevEndIndex = -1;

    /// <summary>
    ///     上次最开始的能见到的索引
    /// </summary>
    private int prevStartIndex = -1;

    /// <summary>
    /// 模型列表的最后搜索用户ID
    /// </summary>
    private readonly int m_LastSearchUserId;
    /// <summary>
    /// Panel clip offset captured in InitComponents; restored when all items fit without scrolling.
    /// </summary>
    private Vector2 defaultOffsetInt;
    private Vector3 defaultPanelPosition;

    public Texture2D defaultTextureForLoading;

    /// <summary>
    ///     画廊模式种类
    /// </summary>
    private GalleryModeT GalleryMode;

    /// <summary>
    /// Set whenever pooled children are added or destroyed, so the cached child list is fetched
    /// again.
    /// </summary>
    private bool isNeedToUpdateChildOfGridForModelTexture;
    public SBButton m_Button_CreateNew;
    public SBButton m_Button_GalleryTab;

    /// <summary>
    ///     网格的子物体列表
    /// </summary>
    private List<Transform> m_childListForModelTexture;

    public UIEventListener m_EventListener_Search;
    public GameObject m_GameObject_NetworkWarningMsg;
    public GameObject m_GameObject_Loading;
    public GameObject m_GameObject_NoResult;
    public GameObject m_GameObject_NoResult_MyStudio;
    public SBTabControl m_TabControl_ExpandToFull;
    public SBTabControl m_TabControl_Mode;
    public UIInput m_UIInput_Search;
    public UIWidget m_Widget_RecentCreations;
    public UIWidget m_Widget_GalleryItems;
    public UIWidget m_Widget_scrollViewWidget;
    /// <summary>
    /// Full content height in pixels, rows times 136; used to map the scroll bar value to a clip
    /// offset and back.
    /// </summary>
    private float mTotalHeight;
    /// <summary>
    /// Size of the recycled pool, which is the number of grid children and of entries in
    /// texture2dList.
    /// </summary>
    private int numOfImage;
    /// <summary>
    /// Total number of models in the current list, or 0 when the list is null.
    /// </summary>
    private int numOfItem;

    /// <summary>
    /// One Texture2D per pooled child, added and destroyed in step with the children in
    /// prepareTextures; created in Start.
    /// </summary>
    private List<Texture2D> texture2dList;

    /// <summary>
    ///     Ui网格对象
    /// </summary>
    public UIGrid uiGridForModelTexture;

    public UIPanel uiPanel;
    public UIScrollView uiScrollView;
    public UIScrollBar verticalScrollBar;

    /// <summary>
    ///     获取网格的子物体列表
    /// </summary>
    private List<Transform> ChildListOfGridForBrickTexture
    {
        get
        {
            // Fetches the grid's children only when nothing is cached or the pool has changed,
            // instead of on every access.
            if (m_childListForModelTexture == null || isNeedToUpdateChildOfGridForModelTexture)
            {
                m_childListForModelTexture = uiGridForModelTexture.GetChildList();
                isNeedToUpdateChildOfGridForModelTexture = false;
            }

            return m_childListForModelTexture;
        }
    }

    /// <summary>
    /// Zenject calls this to supply the dependencies; it only stores them.
    /// </summary>
    [Inject]
    public void Init(
        HomeScreen_ModelTexture_Factory homeScreenModelTextureFactory,
        PriviNexManager priviNexManager,
        IPriviNexLoginService priviNexLoginService,
        PriviNexLoginDialogService priviNexLoginDialogService,
        IHomeScreenGalleryPreferences homeScreenGalleryPreferences,
        SignalBus signalBus)
    {
        _modelTextureFactory = homeScreenModelTextureFactory;
        _priviNexManager = priviNexManager;
        _priviNexLoginService = priviNexLoginService;
        _priviNexLoginDialogService = priviNexLoginDialogService;
        _homeScreenGalleryPreferences = homeScreenGalleryPreferences;
        _signalBus = signalBus;
    }

    /// <summary>
    ///     处理搜索关键词变化的事件
    /// </summary>
    private void OnHandleSearchKeywordChanged()
    {
        if (m_UIInput_Search.value.Trim() == m_LastSearchKeyword)
        {
            return;
        }
        
        m_LastSearchKeyword = m_UIInput_Search.value;

        // The grid is rebuilt on the next ready frame, and Update passes the new keyword to
        // IsReadyToGetModelList.
        isNeedReInit = true;
    }

    /// <summary>
    ///     构建模型索引到模型图片基础信息对象的映射字典
    /// </summary>
    private void prepareIndexToStudioModelInfoDic()
    {
        //clear local map
        indexToStudioModelInfoDic.Clear();

        //prepare IndexToPicFileInfo dictionary
        var modelBasicList = GalleryMode == 0
            ? GalleryItemManager.Instance.GetModelList(1)
            : GalleryItemManager.Instance.MyStudioModelList;
        // The count comes from TotalCount rather than from the first page, so indices can point
        // into later pages that UpdateModelTextures fetches on demand.
        numOfItem = modelBasicList?.TotalCount ?? 0;

        // Shows the empty message that matches the current mode; both messages are hidden when
        // models exist.
        if (numOfItem == 0)
        {
            if (GalleryMode == 0)
            {
                m_GameObject_NoResult.SetActive(true);
            }
            else
            {
                m_GameObject_NoResult_MyStudio.SetActive(true);
            }
        }
        else
        {
            m_GameObject_NoResult.SetActive(false);
            m_GameObject_NoResult_MyStudio.SetActive(false);
        }

        NotifyOnNumOfModelChanged();
    }

    /// <summary>
    ///     通知模型数量已经更新
    /// </summary>
    private void NotifyOnNumOfModelChanged()
    {
        if (onNumOfModelChanged != null)
        {
            onNumOfModelChanged(numOfItem);
        }
    }

    /// <summary>
    ///     准备模型图片
    /// </summary>
    private void prepareTextures()
    {
        if (uiPanel == null || uiGridForModelTexture == null)
        {
            return;
        }

        var numOfColumn = getNumOfColumn();
        // Rows needed to cover the viewport, rounded up, with 136 as the padded row height.
        // Example: a height of 500 gives ceil(3.68) = 4.
        int numOfRow = Mathf.CeilToInt(m_Widget_scrollViewWidget.height * 1f / 136f);

        if (numOfRow < 1)
        {
            numOfRow = 1;
        }

        // The pool holds two spare rows beyond the visible ones, so items can be recycled above
        // and below while scrolling, but it never exceeds the model count. Example: 4 rows and 4
        // columns give 6 × 4 = 24, cut to 10 when only 10 models exist.
        var _numOfImage = (numOfRow + 2) * numOfColumn;
        _numOfImage = Mathf.Min(_numOfImage, numOfItem);

        // Forgets the last visible range so repositionTextures does not skip its layout, even when
        // the pool size is unchanged.
        prevStartIndex = -1;
        prevEndIndex = -1;

        //update numOfImage
        if (numOfImage == _numOfImage)
        {
            return;
        }

        isNeedToUpdateChildOfGridForModelTexture = true;

        if (numOfImage > _numOfImage)
        {
            //destory Texture item
            for (var j = _numOfImage; j < numOfImage; j++)
            {
                // Always removes at index _numOfImage: each removal shifts the later entries down,
                // so this one index reaches every surplus item in turn.
                Destroy(texture2dList[_numOfImage]);
                texture2dList.RemoveAt(_numOfImage);
                // DestroyImmediate detaches the child at once; a deferred Destroy would leave it
                // in the grid, and GetChild would return the same child on the next pass.
                DestroyImmediate(uiGridForModelTexture.GetChild(_numOfImage).gameObject);
            }
        }
        else
        {
            //add Texture item
            for (var j = numOfImage; j < _numOfImage; j++)
            {
                var modelTexture = _modelTextureFactory.Create();

                // Each new item reports clicks and likes back here, carrying its StudioModelInfo.
                modelTexture.OnClicked += OnModelClicked;
                modelTexture.OnLiked += OnModelLiked;

                var go = modelTexture.gameObject;
                go.transform.SetParent(uiGridForModelTexture.transform);
                go.name = j.ToString();
                go.transform.localScale = Vector3.one;
                go.transform.position = Vector3.zero;
                var widget = go.GetComponent<UIWidget>();
                widget.width = ItemWidth;
                widget.height = ItemHeight;
                widget.UpdateAnchors();

                texture2dList.Add(new Texture2D(ItemWidth, ItemHeight));
            }
        }

        numOfImage = _numOfImage;
    }
    /// <summary>
    /// An item is 160 by 128; the padded sizes 168 and 136 are the column and row pitch, and 136
    /// also appears as a literal in the row math.
    /// </summary>
    private const int ItemWidth = 80*2;
    private const int ItemHeight = 64*2;
    private const int ItemWidthWithPadding = 84*2;
    private const int ItemHeightWithPadding = 68*2;
    /// <summary>
    ///     重定位模型图片位置
    /// </summary>
    private void repositionTextures()
    {
        if (uiPanel == null || uiGridForModelTexture == null)
        {
            return;
        }

        var numOfColumn = getNumOfColumn();
        int numOfRowUp = Mathf.CeilToInt(m_Widget_scrollViewWidget.height * 1f / 136f);

        // Rows that fit fully in the viewport; used at the end to detect content that needs no
        // scrolling.
        int numOfRowDown = Mathf.FloorToInt(m_Widget_scrollViewWidget.height * 1f / 136f);
        if (numOfColumn < 1)
        {
            numOfColumn = 1;
        }

        // Total content height rounds the row count up. Example: 10 items in 4 columns gives
        // 3 rows times 136, which is 408.
        mTotalHeight = Mathf.CeilToInt(numOfItem * 1f / numOfColumn) * 136f;
        // The thumb size is the visible fraction of the content, never below 0.05. Example: a
        // viewport of 500 over a total of 1360 gives 0.37.
        verticalScrollBar.barSize = Mathf.Max(m_Widget_scrollViewWidget.height / mTotalHeight, 0.05f);
        float scrollableHeight = mTotalHeight - m_Widget_scrollViewWidget.height;
        // Derives the bar value from the clip offset; it is 0 when the content is no taller than
        // the viewport, which also avoids dividing by zero or a negative height.
        verticalScrollBar.value = scrollableHeight > 0f ? -uiPanel.clipOffset.y / scrollableHeight : 0f;

        // Hides the bar when the whole content fits.
        if (verticalScrollBar.barSize > 0.9999999f)
        {
            verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            verticalScrollBar.gameObject.SetActive(true);
        }

        //move grid to left top point
        Vector2 position = uiGridForModelTexture.transform.localPosition;
        // Puts the grid origin at the viewport's top edge, so row 0 starts at the top.
        position.y = m_Widget_scrollViewWidget.height / 2;
        uiGridForModelTexture.transform.localPosition = position;

        var startIndex = 0;
        var endIndex = 0;
        if(numOfItem == 0) 
        {
            return;
        }
        //offset panel after scrolling
        var offsetY = 0;
        for (int i = 0; i < 2; i++)
        {
            startIndex = (int) (-uiPanel.clipOffset.y - offsetY)/(ItemHeightWithPadding)*numOfColumn;
            startIndex = Mathf.Max(startIndex, 0);
        }
        // First visible index is the number of whole padded rows scrolled past, times the columns;
        // the cast happens before the integer division. Example: 300 pixels scrolled with 4
        // columns gives 300 / 136 = 2 rows, so index 8.
        startIndex = (int) (-uiPanel.clipOffset.y - offsetY)/(ItemHeightWithPadding)*numOfColumn;
        startIndex = Mathf.Max(startIndex, 0);
        endIndex = startIndex + numOfRowUp * numOfColumn - 1;
        // The last index is capped by the visible rows, the last model and the pool size. Example:
        // start 8, 4 rows, 4 columns, 30 models and a pool of 24 give min(23, 29, 31) = 23.
        endIndex = Mathf.Min(new int[] { endIndex, numOfItem - 1, startIndex + numOfImage - 1 });

        // Skips the relayout when the visible range is unchanged since the last call.
        if (prevStartIndex == startIndex && prevEndIndex == endIndex)
        {
            return;
        }

        prevStartIndex = startIndex;
        prevEndIndex = endIndex;

        // Pool-aligned base index: child j starts at floorStartIndex + j, so a child only ever
        // holds indices equal to j modulo the pool size. Example: start 32 with a pool of 24 gives
        // 24.
        var floorStartIndex = (startIndex / numOfImage) * numOfImage;

        var imageX = 4;
        var imageY = -4;
        var childList = ChildListOfGridForBrickTexture;
        for (var j = numOfImage - 1; j >= 0; j--)
        {
            var widget = childList[j].GetComponent<UIWidget>();
            var item = childList[j].Find("Texture").GetComponent<UITexture>();
            var modelTexture = childList[j].GetComponent<HomeScreen_ModelTexture>();

            var rowIndex = 0;
            var columnIndex = 0;

            var modeIndex = floorStartIndex + j;
            // A child lying more than one row before the visible range jumps forward a whole pool,
            // and one lying more than a row after it jumps back, as long as the new index stays
            // within the models. Example: base 24, start 32 and 4 columns: child 0 at 24 is below
            // 28, so it moves to 48 when at least 49 models exist.
            if (modeIndex < startIndex - numOfColumn && modeIndex + numOfImage < numOfItem)
            {
                modeIndex += numOfImage;
            }
            else if (modeIndex > endIndex + numOfColumn && modeIndex - numOfImage >= 0)
            {
                modeIndex -= numOfImage;
            }

            rowIndex = modeIndex / numOfColumn;
            columnIndex = modeIndex % numOfColumn;

            // Clearing the info and showing the loading texture makes UpdateModelTextures refill
            // this item for its new index, from the cache when one exists.
            modelTexture.ClearModelInfo();
            item.mainTexture = defaultTextureForLoading;
            item.width = ItemWidth;
            item.height = ItemHeight;
            // Slots past the last model get index -1 and are hidden.
            modelTexture.Index = modeIndex >= numOfItem? -1 : modeIndex;
            if (modelTexture.Index < 0)
            {
                widget.gameObject.SetActive(false);
            }
            else
            {
                widget.gameObject.SetActive(true);
            }

            // x is the column times 168 plus a 4 pixel margin; y goes down one padded row per row
            // from the top origin. Example: index 9 with 4 columns is row 2, column 1, which gives
            // x = 172 and y = -412.
            widget.SetRect(columnIndex * ItemWidthWithPadding + imageX,
                -rowIndex * ItemHeightWithPadding - ItemHeightWithPadding + imageY, ItemWidth, ItemHeight);
        }

        // Lets the scroll view recompute its bounds after items have moved or been hidden.
        uiScrollView.InvalidateBounds();

        // When all items fit within the fully visible rows, scrolling resets to the top using the
        // offset captured at start.
        if (numOfItem < numOfRowDown * numOfColumn)
        {
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
            uiPanel.clipOffset = defaultOffsetInt;
        }
    }

    /// <summary>
    /// 更新画廊列表中的模型图片
    /// </summary>
    private void UpdateModelTextures()
    {
        UITexture texture;
        HomeScreen_ModelTexture brickTexture;
        float guessImageRatio = 1.25f; // 80 / 64
        var childList = ChildListOfGridForBrickTexture;
        // Bounded by both the pool size and the actual child count.
        for (var i = 0; i < numOfImage && i < childList.Count; i++)
        {
            brickTexture = childList[i].GetComponent<HomeScreen_ModelTexture>();
            texture = childList[i].Find("Texture").GetComponent<UITexture>();
            
            // Hidden slots carry index -1 and are skipped.
            if (brickTexture.Index >= 0)
            {
                // Example: index 123 is page 3, at offset 23 within it.
                int pageIndex = brickTexture.Index / _modelPageSize + 1;
                int indexOffset = brickTexture.Index % _modelPageSize;
                // Only items not yet filled since their last reassignment are processed; filled
                // items keep their info.
                if (brickTexture.ModelInfo == null)
                {
                    UserModelList modelList = null;
                    if (GalleryMode == GalleryModeT.Gallery
                        && GalleryItemManager.Instance.IsReadyToGetModelList(pageIndex, _modelPageSize, m_LastSearchUserId, m_LastSearchKeyword))
                    {
                        modelList = GalleryItemManager.Instance.GetModelList(pageIndex);
                    }

                    if (GalleryMode == GalleryModeT.MyStudio
                        && GalleryItemManager.Instance.IsReadyToGetMyStudioModelList())
                    {
                        modelList = GalleryItemManager.Instance.MyStudioModelList;
                    }

                    // If the list this item needs is not ready, the whole pass stops for this
                    // frame, and Update calls it again on the next one.
                    if (modelList == null)
                    {
                        return;
                    }
                        
                    if (modelList.Models != null && modelList.Models.Length > indexOffset)
                    {
                        // Gallery lists are paged, so the offset within the page is used; the
                        // MyStudio list is indexed directly.
                        var offsetIndex = GalleryMode == GalleryModeT.Gallery? indexOffset : brickTexture.Index;
                        UserModel userModel = modelList.Models[offsetIndex];
                        StudioModelInfo modelInfo;
                        // Cached info survives recycling; the dictionary is cleared only when the
                        // list is rebuilt.
                        if (!indexToStudioModelInfoDic.TryGetValue(brickTexture.Index, out modelInfo))
                        {
                            if (userModel == null)
                            {
                                // A missing model, or an image that is still loading, leaves the
                                // item on its loading texture and is retried on the next frame.
                                continue;
                            }

                            // The thumbnail URL is preferred, with the main image as the fallback.
                            var imageUrl = userModel.MainThumbnail == null
                                ? userModel.MainImage.Url
                                : userModel.MainThumbnail.Url;
                            if (imageUrl == null || !GalleryItemManager.Instance.IsReadyToImage(imageUrl))
                            {
                                continue;
                            }

                            modelInfo = new StudioModelInfo();
                            modelInfo.thumbnail = GalleryItemManager.Instance.GetImage(imageUrl);
                            modelInfo.ModelBasic = userModel;
                            indexToStudioModelInfoDic[brickTexture.Index] = modelInfo;
                        }
                        

                        brickTexture.InitializeModelInfo(modelInfo);

                        if (modelInfo.thumbnail != null)
                        {
                            texture.mainTexture = modelInfo.thumbnail;

                            var imageRatio = 1f * modelInfo.thumbnail.width / modelInfo.thumbnail.height;
                            // Fits the image inside the 160 by 128 slot while keeping its aspect
                            // ratio. Example: a square image with ratio 1 gets 128 by 128, and a
                            // 2:1 image gets 160 by 80.
                            if (guessImageRatio > imageRatio)
                            {   
                                texture.height = ItemHeight;
                                texture.width = Mathf.FloorToInt(imageRatio * ItemHeight);
                            }
                            else
                            {
                                texture.width = ItemWidth;
                                texture.height = Mathf.FloorToInt(ItemWidth / imageRatio);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    ///     当画廊列表移动时
    /// </summary>
    private void OnScrollViewMove()
    {
        // Only raises the flag; the layout itself happens in Update.
        isNeedReposition = true;
    }

    /// <summary>
    ///     更新Ui锚点时
    /// </summary>
    private void UpdateAnchors()
    {
        if (BuildingPalettePanel.Current == null)
        {
            return;
        }

        // Places the grid origin at the panel's top-left corner.
        uiGridForModelTexture.transform.localPosition =
            new Vector2(-uiPanel.width / 2, uiPanel.height / 2);

        isNeedReposition = true;
    }


    /// <summary>
    ///     设置重新初始化
    /// </summary>
    private void SetReInit()
    {
        isNeedReInit = true;
    }

    /// <summary>
    ///     刷新内容
    /// </summary>
    private void RefreshContent()
    {
        // Asks the manager to reload its data, and rebuilds the grid once the list is ready again.
        GalleryItemManager.Instance.Refresh();
        isNeedReInit = true;
    }

    /// <summary>
    /// 处理展开画廊显示内容值变化的事件
    /// </summary>
    /// <param name="oldValue">原值</param>
    /// <param name="newValue">新值</param>
    private void IsGalleryExpanded_ValueChanged(bool oldValue, bool newValue)
    {
        UpdateLayoutForGalleryFullMode();
    }

    /// <summary>
    ///     更新全图模式布局
    /// </summary>
    private void UpdateLayoutForGalleryFullMode()
    {
        // Keeps the expand tab in step with the expanded state. Passing true makes SetActiveTab
        // fire again, so the tab always matches the state.
        m_TabControl_ExpandToFull.SetActiveTab(_isGalleryExpanded.Value ? 1 : 0, true);
        if (_isGalleryExpanded.Value)
        {
            // Expanded: recent creations are hidden and the gallery anchors move up, which leaves
            // more height for rows.
            m_Widget_RecentCreations.gameObject.SetActive(false);
            m_Widget_GalleryItems.topAnchor.absolute = -8;
            m_Widget_scrollViewWidget.topAnchor.absolute = -50 - 28; //-50(buttons) - 28(filters)
        }
        else
        {
            m_Widget_RecentCreations.gameObject.SetActive(true);
            m_Widget_GalleryItems.topAnchor.absolute = -230;
            m_Widget_scrollViewWidget.topAnchor.absolute = -300;
        }

        // Re-evaluates the anchors on these widgets and their children so the new offsets apply
        // now; the changed viewport height is then picked up by a reposition.
        m_Widget_GalleryItems.BroadcastMessage("UpdateAnchors");
        m_Widget_scrollViewWidget.BroadcastMessage("UpdateAnchors");

        isNeedReposition = true;
    }

    /// <summary>
    ///     处理画廊模式变化
    /// </summary>
    /// <param name="index">模式索引</param>
    private void HandleGalleryModeChanged(int index)
    {
        // Tab 0 is the public gallery; any other index means MyStudio.
        if (index == 0)
            GalleryMode = GalleryModeT.Gallery;
        else
            GalleryMode = GalleryModeT.MyStudio;

        if (GalleryMode == GalleryModeT.MyStudio)
        {
            // Goes through the login dialog service: the first callback rebuilds the grid, and the
            // second switches the mode tab back to the first tab.
            _priviNexLoginDialogService.DoLoggedInAction(() => { isNeedReInit = true; },
                () => { m_TabControl_Mode.SetActiveTab(0, true); }
            );
        }
        else
        {
            isNeedReInit = true;
        }
    }

    /// <summary>
    ///     初始化组件
    /// </summary>
    private void InitComponents()
    {
        // Slower mouse wheel scrolling on the Windows player.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            uiScrollView.scrollWheelFactor = 0.5f;
        }

        // Captures the starting clip offset, which repositionTextures restores when no scrolling
        // is needed.
        defaultOffsetInt = uiPanel.clipOffset;
        defaultPanelPosition = uiPanel.transform.localPosition;
        // Applies the initial expanded or collapsed layout.
        UpdateLayoutForGalleryFullMode();
    }


    /// <summary>
    ///     初始化事件句柄
    /// </summary>
    private void initEventHanlder()
    {
        // Momentum scrolling and scroll bar changes both lead to a reposition in the next Update.
        uiScrollView.onMomentumMove += OnScrollViewMove;
        EventDelegate.Add(verticalScrollBar.onChange, UpdateUIPanelTransformBasedOnScrollBarPosition);

        // Submitting, leaving the field and clicking the search button all apply the keyword; an
        // unchanged keyword is ignored.
        EventDelegate.Add(m_UIInput_Search.onSubmit, OnHandleSearchKeywordChanged);
        EventDelegate.Add(m_UIInput_Search.onDeselected, OnHandleSearchKeywordChanged);
        m_EventListener_Search.onClick += obj =>
        {
            OnHandleSearchKeywordChanged();
        };

        // Every expand tab toggles the expanded state.
        foreach (GameObject tab in m_TabControl_ExpandToFull.m_ContentList)
        {
            EventDelegate.Add(tab.GetComponent<SBButton>().onClick, OnHandleClickExpandingGalleryView);
        }
        
        EventDelegate.Add(m_Button_CreateNew.onClick, () =>
        {
            BelleMex.Instance.newEmptyModel();
            HomeScreen.Current.HandleClose(false);
        });

        EventDelegate.Add(m_Button_GalleryTab.onClick, () =>
        {
            m_TabControl_Mode.SetActiveTab(0, true);
        });

        // Filter changes, refresh clicks and login state changes all lead to a rebuild.
        _homeScreenGalleryPreferences.FiltersChanged += SetReInit;
        _isGalleryExpanded.ValueChanged += IsGalleryExpanded_ValueChanged;
        m_TabControl_Mode.onActived += HandleGalleryModeChanged;

        HomeScreen_RefreshModelList.onClick += RefreshContent;
        _signalBus.Subscribe<LoginStateChangedSignal>(RefreshContent);
    }

    private void OnHandleClickExpandingGalleryView()
    {
        // Changing the value runs UpdateLayoutForGalleryFullMode through the ValueChanged
        // subscription.
        _isGalleryExpanded.Value = !_isGalleryExpanded.Value;
        m_TabControl_ExpandToFull.SetActiveTab(_isGalleryExpanded.Value ? 1 : 0, true);
    }

    /// <summary>
    ///     获取图片列数
    /// </summary>
    /// <returns>图片列数</returns>
    private int getNumOfColumn()
    {
        // Integer division by the 168 pixel column pitch, with a minimum of 1. Example: a width of
        // 700 gives 4.
        var numOfColumn = m_Widget_scrollViewWidget.width / ItemWidthWithPadding;

        if (numOfColumn < 1)
        {
            numOfColumn = 1;
        }

        return numOfColumn;
    }

    private void Start()
    {
        // The list must exist before Update first calls prepareTextures.
        texture2dList = new List<Texture2D>();
        InitComponents();
        initEventHanlder();
    }

    /// <summary>
    /// The loading indicator and the scroll view are shown alternately, and the empty messages are
    /// hidden while loading.
    /// </summary>
    private void SetLoadingIndicator(bool isShow)
    {
        m_GameObject_Loading.SetActive(isShow);
        uiScrollView.gameObject.SetActive(!isShow);

        if (isShow)
        {
            m_GameObject_NoResult.SetActive(false);
            m_GameObject_NoResult_MyStudio.SetActive(false);
        }
    }

    private void Update() // 每帧调用
    {
        // Loading stays visible until the list is ready.
        if (isNeedReInit)
        {
            SetLoadingIndicator(true);
        }

        // The network warning replaces the loading indicator only while there are no items to
        // show.
        if (GalleryItemManager.Instance.HasNetworkProblem && numOfItem == 0)
        {
            m_GameObject_NetworkWarningMsg.SetActive(true);
            SetLoadingIndicator(false);
        }
        else
        {
            m_GameObject_NetworkWarningMsg.SetActive(false);
        }

        // Nothing below runs until the list for the current mode is ready, checked with the same
        // page size and keyword that UpdateModelTextures uses.
        if (GalleryMode == GalleryModeT.Gallery && !GalleryItemManager.Instance.IsReadyToGetModelList(1, _modelPageSize,
                m_LastSearchUserId, m_LastSearchKeyword))
        {
            return;
        }

        if (GalleryMode == GalleryModeT.MyStudio && !GalleryItemManager.Instance.IsReadyToGetMyStudioModelList())
        {
            return;
        }

        SetLoadingIndicator(false);

        if (isNeedReInit)
        {
            isNeedReInit = false;

            // Returns to the top before rebuilding, so the new list starts scrolled up.
            verticalScrollBar.barSize = 1;
            verticalScrollBar.value = 0;
            UpdateUIPanelTransformBasedOnScrollBarPosition();

            // The count must be updated first, because prepareTextures and repositionTextures size
            // and place items from it.
            prepareIndexToStudioModelInfoDic();
            isNeedReposition = true;
        }

        if (isNeedReposition)
        {
            isNeedReposition = false;
            prepareTextures();
            repositionTextures();
        }

        if (isNeedResetScrollPos)
        {
            isNeedResetScrollPos = false;
            verticalScrollBar.value = 0;
        }


        // Runs on every ready frame to fill items whose pages or images have arrived since the
        // last one.
        UpdateModelTextures();
    }

    private void UpdateUIPanelTransformBasedOnScrollBarPosition()
    {
        // Maps the bar value to a clip offset over the scrollable height and moves the panel by
        // the opposite amount. Example: value 0.5, a total of 1000 and a viewport of 400 give a
        // clip y of -300 and a panel y of 300.
        uiPanel.clipOffset = new Vector2(0,
            -verticalScrollBar.value * (mTotalHeight - m_Widget_scrollViewWidget.height));
        uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
        isNeedReposition = true;
    }

    private void OnModelClicked(StudioModelInfo modelInfo)
    {
        // When details are already loaded, the view is counted and detail mode opens at once.
        if (modelInfo.IsReadyModelDetail)
        {
            GalleryItemManager.Instance.IncrementModelViewCount(modelInfo);
            SwitchToModelDetailMode(modelInfo);
            return;
        }

        // Otherwise a progress circle shows while the details load, and the callback counts the
        // view and opens detail mode.
        ProgressCircular.Show("Loading...");

        GalleryItemManager.Instance.InitializeModelDetail(modelInfo, () =>
        {
            GalleryItemManager.Instance.IncrementModelViewCount(modelInfo);

            if (ProgressCircular.current != null)
            {
                ProgressCircular.Hide();
            }

            SwitchToModelDetailMode(modelInfo);
        });
    }

    void SwitchToModelDetailMode(StudioModelInfo modelInfo)
    {
        // Hands the selected model to the home screen, then switches it to detail mode.
        HomeScreen.Current.CurrentModelBasic = modelInfo.ModelBasic;
        HomeScreen.Current.CurrentModelDetail = modelInfo.ModelDetail;
        HomeScreen.Current.Mode = HomeScreen.ModeT.ModelDetail;
    }

    private void OnModelLiked(StudioModelInfo modelInfo)
    {
        GalleryItemManager.Instance.ToggleLike(modelInfo);
    }

    public void OnDestroy()
    {
        // Removes the handlers added on the preferences, the expand state, the static refresh
        // event and the signal bus.
        _homeScreenGalleryPreferences.FiltersChanged -= SetReInit;
        _isGalleryExpanded.ValueChanged -= IsGalleryExpanded_ValueChanged;

        HomeScreen_RefreshModelList.onClick -= RefreshContent;
        _signalBus.Unsubscribe<LoginStateChangedSignal>(RefreshContent);
    }

    /// <summary>
    ///     画廊模式(枚举)
    /// </summary>
    private enum GalleryModeT
    {
        /// <summary>
        /// Gallery must stay 0, because prepareIndexToStudioModelInfoDic compares GalleryMode
        /// against 0.
        /// </summary>
        Gallery,
        MyStudio
    }
}
