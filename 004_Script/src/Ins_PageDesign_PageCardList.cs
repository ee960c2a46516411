/*
 * Shows the pages of the loaded instruction data as a vertical list of page cards. Only a small
 * pool of card objects is kept, and they are repositioned as the view scrolls. Page data is
 * wrapped twice: each page gets a page meta, and each page meta gets a card meta. Lookup
 * dictionaries let both kinds of wrapper be reused across rebuilds, so existing card metas outlive
 * a rebuild. Events and property setters only raise dirty flags, and Update handles the flags in a
 * fixed order: rebuild the metas, recompute the item height, redraw the visible cards, then scroll
 * to the current page. Single and shift-range selection live in one shared list, and changes are
 * announced through static delegates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script;
using Script.Services;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_PageCardList : MonoBehaviour
{
	private Ins_PageDesign_PageCardItem_Factory _pageCardItemPrefabFactory;
	private BelleMexWrapper _belleMexWrapper;
	private BelleMex _belleMex;
	private ILoadedFileService _loadedFileService;

	/// <summary>
	/// Zenject calls this to inject dependencies before Start runs. The handlers that
	/// initEventHandler attaches to _belleMex need these fields set.
	/// </summary>
	[Inject]
	public void Init(Ins_PageDesign_PageCardItem_Factory pageCardItemPrefabFactory, BelleMexWrapper belleMexWrapper,
		BelleMex belleMex, ILoadedFileService loadedFileService)
	{
		_pageCardItemPrefabFactory = pageCardItemPrefabFactory;
		_belleMexWrapper = belleMexWrapper;
		_belleMex = belleMex;
		_loadedFileService = loadedFileService;
	}

	/// <summary>
	/// Names a page to select during the next scroll-to-current pass in Update. It is cleared
	/// whether or not a matching card is found.
	/// </summary>
	public Ins_PageItemData PostCurrentPageItemData { get; set; }


	/// <summary>
	/// Assigning the same model is ignored. Assigning a new model drops the current card and
	/// schedules a full rebuild on the next Update.
	/// </summary>
	public LDrawModel ActiveModel
	{
		get { return m_activeModel; }
		set
		{
			if (m_activeModel == value)
				return;

			m_activeModel = value;
			m_CurrentPageCardMeta = null;
			m_isNeedRebuildAll = true;
		}
	}

	/// <summary>
	/// The setter appends to the selection list without clearing it, so HandleOnClick clears the
	/// selection first. A null value leaves the selection untouched but still fires both delegates.
	/// </summary>
	public Ins_PageDesign_PageCardItemMeta CurrentPageCardMeta
	{
		get { return m_CurrentPageCardMeta; }
		set
		{
			m_CurrentPageCardMeta = value;

			if (m_CurrentPageCardMeta != null)
			{
				m_selectedPageCardMetaList.Add(value);
				m_CurrentPageCardMeta.IsSelected = true;
				m_isNeedReDrawAll = true;
			}

			if (onChangedCurrentPageCard != null)
				onChangedCurrentPageCard();

			if (onChangedMultipleSelection != null)
				onChangedMultipleSelection(ref m_selectedPageCardMetaList);

			Resources.UnloadUnusedAssets();
		}
	}

	public List<Ins_PageDesign_PageCardItemMeta> SelectedPageCardMetaList
	{
		get { return m_selectedPageCardMetaList; }
	}

	/// <summary>
	/// Builds a fresh list on every call, in the same order as the selection list.
	/// </summary>
	public List<Ins_PageItemData> SelectedPageDataList
	{
		get
		{
			var list = new List<Ins_PageItemData>();
			foreach (var meta in m_selectedPageCardMetaList)
			{
				list.Add(meta.PageItemMeta.PageData);
			}

			return list;
		}
	}

	public List<Ins_PageDesign_PageItemMeta> PageItemMetaList
	{
		get { return m_pageMetaList; }
	}


	/// <summary>
	/// Read once by RebuildAll, which passes it on as redrawAll and then resets it to false.
	/// </summary>
	private bool RedrawAllOnReBuild { get; set; }

	public void SetIsNeedRebuildAll(bool redrawall = false)
	{
		RedrawAllOnReBuild = redrawall;
		m_isNeedRebuildAll = true;
	}

	private void initEventHandler()
	{
		scrollView.onMomentumMove += OnScrollViewMove;
		EventDelegate.Add(verticalScrollBar.onChange, OnHandleVerticalScrollBarValueChanged);
		onChangedMultipleSelection += UpdateInfo;
		Preferences.Instance.onScreenSizeChanged += SetIsNeedToRecalucateItemIndexTrue;
		_belleMex.onPrepareOpenLDrawFile += HandleOnPrepareOpenLDrawFile;
		_belleMex.onCompleteOpenModel += HandleOnCompleteOpenModel;

		EventDelegate.Set(info.transform.Find("Trash").GetComponent<SBButton>().onClick, DeleteSelectingEmptyPages);
	}


	/// <summary>
	/// Unsubscribes from the shared and static event sources and from the current InsData, so none
	/// of them keeps calling a destroyed component.
	/// </summary>
	void OnDestroy()
	{
		onChangedMultipleSelection -= UpdateInfo;
		Preferences.Instance.onScreenSizeChanged -= SetIsNeedToRecalucateItemIndexTrue;
		_belleMex.onPrepareOpenLDrawFile -= HandleOnPrepareOpenLDrawFile;
		_belleMex.onCompleteOpenModel -= HandleOnCompleteOpenModel;
		RemoveEventHandlerForInsData();
	}


	void Start()
	{
		// clear selection on part canvas, if selection mode was switched
		SelectionManager.Instance.clearSelection();

		initEventHandler();
		// Static handle to the most recently started instance.
		Current = this;
	}

	/// <summary>
	/// The card width is the scroll view width minus the prefab's padding (the widget size minus
	/// the texture size), and the height follows the paper's aspect ratio. For example, a width of
	/// 300, padding of (20, 40) and paper of 210x297 give a card of 280x396 and an item height of
	/// 436.
	/// </summary>
	public void SetSize(Vector2 paperSize)
	{
		int widhtForPageCards = scrollViewWidget.width;
		var pageCardItem = _pageCardItemPrefab.GetComponent<Ins_PageDesign_PageCardItem>();
		var textureWidget = pageCardItem.m_texture;
		var paddingSize = pageCardItem.GetComponent<UIWidget>().localSize - textureWidget.localSize;
		float cardWidth = (widhtForPageCards - paddingSize.x);
		float cardHeight = cardWidth / paperSize.x * paperSize.y;
		float totalItemHeight = (cardHeight + paddingSize.y);
		m_itemHeight = (int)totalItemHeight;
		s_TextureWidth = Mathf.FloorToInt(cardWidth);
		s_TextureHeight = Mathf.FloorToInt(cardHeight);
	}

	void Update()
	{
		// The first frame only picks up a file that was loaded before this component started.
		// Rebuilding waits for the next frame.
		if (!m_isStarted)
		{
			m_isStarted = true;
			if (_loadedFileService.LoadedFile != null)
			{
				HandleOnCompleteOpenModel();
			}

			return;
		}

		if (ActiveModel == null)
		{
			return;
		}

		// When the view is resized, the visible rows must be recomputed.
		if (m_scrollViewHeight != scrollViewWidget.height)
		{
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedRebuildAll)
		{
			m_isNeedRebuildAll = false;
			RebuildAll();
			m_isNeedReDrawAll = true;
		}

		if (m_isNeedToRecalucateItemsHeight)
		{
			m_isNeedToRecalucateItemsHeight = false;
			CalculateHeightOfItems();
		}

		// RedrawAll divides by m_itemHeight, so it is skipped until SetSize has produced a
		// positive height.
		if (m_itemHeight > 0 && m_isNeedReDrawAll)
		{
			m_isNeedReDrawAll = false;
			RedrawAll();
		}

		if (m_isNeedToScrollToCurrentPage)
		{
			m_isNeedToScrollToCurrentPage = false;
			if (PostCurrentPageItemData != null)
			{
				foreach (var pageCardItemMeta in m_pageCardMetaList)
				{
					if (pageCardItemMeta.PageItemMeta.PageData == PostCurrentPageItemData)
					{
						PostCurrentPageItemData = null;
						// HandleOnClick raises the scroll flag again, so one more pass runs next
						// frame with the request already cleared.
						HandleOnClick(pageCardItemMeta);
						break;
					}
				}

				PostCurrentPageItemData = null;
			}

			// This needs a current card, which the rebuild's focus step provides when
			// there are pages.
			if (m_CurrentPageCardMeta != null)
				AdjustScrollBarPositionForItemMeta(m_CurrentPageCardMeta.PageItemMeta);
		}
	}

	public void ClearSelection()
	{
		// Listeners run before any flags are cleared, so they still see the old selection.
		EventDelegate.Execute(onPrepareClearSelection);
		if (m_selectedPageCardMetaList.Count > 0)
		{
			foreach (var selectedListElement in m_selectedPageCardMetaList)
			{
				selectedListElement.IsSelected = false;
			}

			m_selectedPageCardMetaList.Clear();
		}
	}

	/// <summary>
	/// Setting CurrentPageCardMeta adds the card to the emptied selection. The plain click also
	/// resets the shift anchor.
	/// </summary>
	public void HandleOnClick(Ins_PageDesign_PageCardItemMeta meta)
	{
		ClearSelection();

		CurrentPageCardMeta = meta;

		m_shiftSelectionStartedFrom = null;

		if (Ins_PageDesign_PageCardList.onChangedMultipleSelection != null)
			Ins_PageDesign_PageCardList.onChangedMultipleSelection(ref m_selectedPageCardMetaList);

		m_isNeedToScrollToCurrentPage = true;
	}

	/// <summary>
	/// The anchor is the current card at the first shift-click and stays until a plain click. The
	/// range is inclusive. For example, with the anchor at index 5, a click on index 2 swaps the
	/// bounds to 2..5, makes card 2 current, and selects 2, 3, 4 and 5.
	/// </summary>
	public void HandleOnClickWithShift(Ins_PageDesign_PageCardItemMeta meta)
	{
		if (m_shiftSelectionStartedFrom == null)
			m_shiftSelectionStartedFrom = m_CurrentPageCardMeta;

		int start = m_pageCardMetaList.IndexOf(m_shiftSelectionStartedFrom);
		int end = m_pageCardMetaList.IndexOf(meta);

		if (start > end)
		{
			int tmp = start;
			start = end;
			end = tmp;
		}

		if (CurrentPageCardMeta != m_pageCardMetaList[start])
			CurrentPageCardMeta = m_pageCardMetaList[start];

		// Setting the current card above added it to the selection, so the list is cleared before
		// the range is added, which avoids a duplicate.
		ClearSelection();
		for (int i = start; i <= end; i++)
		{
			m_selectedPageCardMetaList.Add(m_pageCardMetaList[i]);
			m_pageCardMetaList[i].IsSelected = true;
		}

		if (onChangedMultipleSelection != null)
			onChangedMultipleSelection(ref m_selectedPageCardMetaList);
	}


	/// <summary>
	/// Passes true to UpdatePageMetaList, so InsData is refreshed from the LDraw steps.
	/// </summary>
	void RebuildAll()
	{
		UpdatePageMetaList(true);
		UpdatePageCardMetaList(RedrawAllOnReBuild);
		RedrawAllOnReBuild = false;
		m_isNeedToScrollToCurrentPage = true;
	}

	/// <summary>
	/// Records the current card's position so focus can stay at the same index after the list is
	/// rebuilt.
	/// </summary>
	public void UpdatePageCardMetaList(bool redrawAll = false)
	{
		int currentMetaIndexBeforeUpdate = 0;
		if (m_CurrentPageCardMeta != null)
		{
			currentMetaIndexBeforeUpdate = m_pageCardMetaList.IndexOf(m_CurrentPageCardMeta);
		}

		// The pooled objects are bound to the old card metas. Destroying them makes RedrawAll
		// rebind everything.
		DestroyAllVisibleItem();

		foreach (var pageCardMeta in m_pageCardMetaList)
		{
			if (!m_pageMetaList.Contains(pageCardMeta.PageItemMeta))
			{
				pageCardMeta.Destroy();
			}
		}

		m_pageCardMetaList.Clear();

		Ins_PageDesign_PageCardItemMeta tmpCardItemMeta;

		// Rebuilds the card list in page order, reusing the card meta already tied to each page
		// meta so its state carries over.
		foreach (Ins_PageDesign_PageItemMeta pageMeta in m_pageMetaList)
		{
			if (pageItemMetaToCardItemDic.TryGetValue(pageMeta, out tmpCardItemMeta))
			{
				tmpCardItemMeta.PageItemMeta = pageMeta;
				m_pageCardMetaList.Add(tmpCardItemMeta);
			}
			else
			{
				m_pageCardMetaList.Add(new Ins_PageDesign_PageCardItemMeta(pageMeta));
			}
		}

		pageItemMetaToCardItemDic.Clear();
		foreach (var pageCardMeta in m_pageCardMetaList)
		{
			pageItemMetaToCardItemDic.Add(pageCardMeta.PageItemMeta, pageCardMeta);
			if (redrawAll)
			{
				pageCardMeta.NotifyChanged();
			}
		}

		if (m_pageCardMetaList.Count > 0)
		{
			// keep the focus
			if (currentMetaIndexBeforeUpdate >= m_pageMetaList.Count)
				currentMetaIndexBeforeUpdate = 0;
			if (m_CurrentPageCardMeta != m_pageCardMetaList[currentMetaIndexBeforeUpdate])
			{
				HandleOnClick(m_pageCardMetaList[currentMetaIndexBeforeUpdate]);
			}
		}

		// The page count may have changed, so the total height and the scroll bar must be
		// recomputed.
		m_isNeedToRecalucateItemsHeight = true;

		if (onChangedPageCardList != null)
			onChangedPageCardList();
	}

	private void UpdateInfo(ref List<Ins_PageDesign_PageCardItemMeta> selectedList)
	{
	}

	/// <summary>
	/// Returns -1 for a meta that is not in the list.
	/// </summary>
	public int GetPageIndex(Ins_PageDesign_PageItemMeta itemMeta)
	{
		return m_pageMetaList.IndexOf(itemMeta);
	}

	public int GetTotalNumPages()
	{
		return m_pageMetaList.Count;
	}

	/// <summary>
	/// Every old meta is first marked invalid. Metas found again through the data lookup are
	/// revalidated, and those still invalid at the end are destroyed. This reuses page metas for
	/// pages that still exist.
	/// </summary>
	void RebuildPageMetaList()
	{
		var insData = _loadedFileService.LoadedFile.InsData;

		var lastPageMetaList = m_pageMetaList;
		foreach (var pageMeta in lastPageMetaList)
		{
			pageMeta.IsValid = false;
		}

		m_pageMetaList = new List<Ins_PageDesign_PageItemMeta>();

		for (int i = 0; i < insData.PageDataList.Count; i++)
		{
			var pageData = insData.PageDataList[i];

			Ins_PageDesign_PageItemMeta pageMeta;
			if (!pageItemDataToPageItemMetaDic.TryGetValue(pageData, out pageMeta))
			{
				pageMeta = new Ins_PageDesign_PageItemMeta(pageData);
			}
			// meta found in previous list, need to refresh
			else if (!pageMeta.IsValid)
			{
				pageMeta.PageData = pageData;
			}

			pageMeta.IsValid = true;
			m_pageMetaList.Add(pageMeta);
		}

		// any items in the lastPageMetaList that are not validiated, need to destory them
		foreach (var pageMeta in lastPageMetaList)
		{
			if (!pageMeta.IsValid)
			{
				pageMeta.Destroy();
			}
		}

		// refresh lookup table
		pageItemDataToPageItemMetaDic.Clear();
		foreach (var pageMeta in m_pageMetaList)
		{
			pageItemDataToPageItemMetaDic.Add(pageMeta.PageData, pageMeta);
		}
	}

	/// <summary>
	/// When fromStepEdit is true, InsData refreshes itself from the LDraw steps. Otherwise the step
	/// item manager rebuilds from the whole loaded file. Both paths then re-derive the page metas.
	/// </summary>
	public void UpdatePageMetaList(bool fromStepEdit = false)
	{
		if (!fromStepEdit)
		{
			Ins_StepItemDataManager.Instance.Rebuild(_loadedFileService.LoadedFile);
		}
		else
		{
			_loadedFileService.LoadedFile.InsData.UpdateFromLDrawStep();
		}


		RebuildPageMetaList();
	}

	public Ins_PageDesign_PageItemMeta AddEmptyPage(int index, bool focusOnNewPage = true, bool isAutogenerated = false)
	{
		Ins_PageDesign_PageItemMeta itemMeta =
			new Ins_PageDesign_PageItemMeta(
				_belleMexWrapper.Ins_PageDesign_AddEmptyPage(index, recordUndo: !isAutogenerated));
		if (index >= m_pageMetaList.Count)
		{
			m_pageMetaList.Add(itemMeta);
		}
		else
		{
			m_pageMetaList.Insert(index, itemMeta);
		}

		UpdatePageCardMetaList();

		if (focusOnNewPage)
			HandleOnClick(m_pageCardMetaList[index]);


		return itemMeta;
	}

	/// <summary>
	/// A null target appends at the end. Otherwise the new page takes the target's index and pushes
	/// the target down.
	/// </summary>
	public void AddEmptyPageBefore(Ins_PageDesign_PageItemMeta itemMeta)
	{
		int index = itemMeta == null ? m_pageMetaList.Count : m_pageMetaList.IndexOf(itemMeta);
		AddEmptyPage(index, true);
	}

	/// <summary>
	/// A null target inserts at the front, index 0.
	/// </summary>
	public Ins_PageDesign_PageItemMeta AddEmptyPageAfter(Ins_PageDesign_PageItemMeta itemMeta,
		bool focusOnNewPage = true, bool isAutogenerated = false)
	{
		int index = itemMeta == null ? 0 : m_pageMetaList.IndexOf(itemMeta) + 1;
		return AddEmptyPage(index, focusOnNewPage, isAutogenerated);
	}


	/// <summary>
	/// If every selected page is empty, the pages are deleted at once. Otherwise the user is asked
	/// first. The closure holds the list built here, so the selection can change before the dialog
	/// is answered.
	/// </summary>
	public void DeleteSelectingEmptyPages()
	{
		var toDelete = new List<Ins_PageDesign_PageItemMeta>();
		bool allEmpty = true;
		foreach (var pageCardMeta in m_selectedPageCardMetaList)
		{
			toDelete.Add(pageCardMeta.PageItemMeta);
			allEmpty &= pageCardMeta.PageItemMeta.IsEmptyPage();
		}

		if (toDelete.Count == 0)
			return;

		if (allEmpty)
		{
			DeletePages(toDelete);
		}
		else
		{
			YesNoWindow yesNoWindow = YesNoWindow.Instantiate(
				"Are you sure you want to delete this page? Any placed content inside will be discarded.",
				"Delete Page",
				"Delete",
				"Cancel");
			yesNoWindow.OnSubmit = ret =>
			{
				if (ret)
					DeletePages(toDelete);
			};
		}
	}


	/// <summary>
	/// Pages are sorted by page number, and the index of the first one is remembered. After the
	/// removal, the page now at that index is selected, or the last page if that index is past the
	/// end. For example, deleting pages 3 and 4 out of 0..4 selects index 2. Nothing is selected
	/// when no pages remain.
	/// </summary>
	private void DeletePages(List<Ins_PageDesign_PageItemMeta> toDelete)
	{
		toDelete.Sort((x, y) => x.PageNum - y.PageNum);
		var firstPage = toDelete.First();
		int selectPageIndex = m_pageMetaList.IndexOf(firstPage);

		foreach (var pageMetaAtIndex in toDelete)
		{
			_loadedFileService.LoadedFile.InsData.RemoveEmptyPage(pageMetaAtIndex.PageData);
			m_pageMetaList.Remove(pageMetaAtIndex);
		}

		UpdatePageCardMetaList();

		if (selectPageIndex >= m_pageMetaList.Count)
			selectPageIndex = m_pageMetaList.Count - 1;

		if (selectPageIndex >= 0)
			HandleOnClick(m_pageCardMetaList[selectPageIndex]);
	}

	public void SetIsNeedToRecalucateItemIndexTrue()
	{
		m_isNeedToRecalucateItemsHeight = true;
	}

	/// <summary>
	/// The bar size is the visible fraction of the list, with a minimum of 0.05 so the handle stays
	/// usable. For example, a view of 600 over 10 items of 200 gives 0.3, and 100 such items gives
	/// 0.03, which is raised to 0.05.
	/// </summary>
	void CalculateHeightOfItems()
	{
		SetSize(_loadedFileService.LoadedFile.InsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels));
		m_numOfItems = m_pageCardMetaList.Count;
		m_totalHeight = m_numOfItems * m_itemHeight;
		if (m_totalHeight != 0)
			verticalScrollBar.barSize = Mathf.Max((float)scrollViewWidget.height / m_totalHeight, .05f);
		else
			verticalScrollBar.barSize = 1;

		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// DestroyImmediate removes the children right away, so a RedrawAll later in the same frame
	/// finds an empty layout.
	/// </summary>
	private void DestroyAllVisibleItem()
	{
		var childList = flowlayout.GetChildList();
		for (int i = 0; i < childList.Count; i++)
		{
			DestroyImmediate(childList[i].gameObject);
		}

		currentVisiblePageCardItemList.Clear();
		currentVisibleMetaList.Clear();
	}

	/// <summary>
	/// The pool holds onepageNum slots, and each slot keeps showing the item whose index has the
	/// same remainder modulo onepageNum. Scrolling therefore moves only the slots that wrap around.
	/// For example, with a view of 600, items of 200, a clip offset of -900 and 20 items:
	/// onepageNum is 5, minIndex is 3 and maxIndex is 7. Slots 0..2 take items 5..7 and slots 3..4
	/// keep items 3..4.
	/// </summary>
	void RedrawAll()
	{
		currentVisibleMetaList.Clear();
		currentVisiblePageCardItemList.Clear();

		m_scrollViewHeight = scrollViewWidget.height;

		// Counts the whole items that fit in the view. At the end, the scroll is reset if the list
		// holds fewer items than this.
		int startIndex = Mathf.FloorToInt((float)m_scrollViewHeight / m_itemHeight);
		int onepageNum = Mathf.CeilToInt((float)m_scrollViewHeight / m_itemHeight);
		if (onepageNum < 1)
			onepageNum = 1;

		onepageNum += 2; // for margin to avoid update items with little scroll

		int minIndex = 0;
		int maxIndex = 0;
		// Starts one item above the first visible row, clamped to 0.
		minIndex = (int)(Mathf.Floor((float)-uiPanel.clipOffset.y / m_itemHeight) - 1);
		minIndex = Mathf.Max(minIndex, 0);
		maxIndex = minIndex + m_numOfItems - 1;
		maxIndex = Mathf.Min(new[] { maxIndex, m_numOfItems - 1, minIndex + onepageNum - 1 });

		// Rounds minIndex down to a multiple of the pool size. This fixes the block that the slot
		// indices count from.
		int metaStartIndex = minIndex / onepageNum * onepageNum;

		var childList = flowlayout.GetChildList();

		Transform emptyObj = null;
		int halfH = m_scrollViewHeight / 2;
		for (int i = 0; i <= onepageNum - 1; i++)
		{
			int metaIndex = metaStartIndex + i;

			if (metaIndex < minIndex && metaIndex + onepageNum < m_numOfItems)
			{
				metaIndex += onepageNum;
			}
			else if (metaIndex > maxIndex && metaIndex - onepageNum >= 0)
			{
				metaIndex -= onepageNum;
			}

			// Slot i reuses the i-th existing child. A new object is created only when an item
			// needs the slot.
			if (i >= childList.Count)
			{
				emptyObj = null;
			}
			else
			{
				emptyObj = childList[i];
				emptyObj.gameObject.SetActive(true);
			}

			Ins_PageDesign_PageCardItemMeta meta = null;
			if (m_pageCardMetaList.Count > metaIndex)
			{
				meta = m_pageCardMetaList[metaIndex];
				if (emptyObj == null)
				{
					emptyObj = _pageCardItemPrefabFactory.Create(_pageCardItemPrefab).transform;
					emptyObj.gameObject.SetActive(true);
					emptyObj.SetParent(flowlayout.transform);
					emptyObj.localScale = Vector3.one;
				}

				var pageItem = emptyObj.GetComponent<Ins_PageDesign_PageCardItem>();
				pageItem.ItemMeta = meta;
				pageItem.Resize(scrollViewWidget.width, m_itemHeight);
				pageItem.PageNumber(metaIndex + 1);
				emptyObj.SetSiblingIndex(i);
				currentVisibleMetaList.Add(meta);
				currentVisiblePageCardItemList.Add(emptyObj);


				int gap = 0;
				var widget = emptyObj.GetComponent<UIWidget>();
				// Rows stack downward from the top edge of the view (halfH), each taking one item
				// height.
				widget.transform.localPosition = new Vector3(-scrollViewWidget.width / 2,
					-metaIndex * m_itemHeight + halfH + gap);
			}

			// A slot past the end of the list has no item, so its object is destroyed.
			if (meta == null && emptyObj != null)
			{
				DestroyImmediate(emptyObj.gameObject);
				emptyObj = null;
			}
		}

		// Children beyond the pool size are kept but hidden.
		for (int i = onepageNum; i < childList.Count; i++)
		{
			childList[i].gameObject.SetActive(false);
		}

		scrollView.InvalidateBounds();

		// The value is the scrolled distance divided by the scrollable distance, the inverse of
		// the mapping in OnHandleVerticalScrollBarValueChanged.
		verticalScrollBar.value = -uiPanel.clipOffset.y / (m_totalHeight - scrollViewWidget.height);

		if (verticalScrollBar.barSize > 0.999f)
		{
			verticalScrollBar.gameObject.SetActive(false);
		}
		else
		{
			verticalScrollBar.gameObject.SetActive(true);
		}

		// A list shorter than the view is pinned to the top.
		if (m_numOfItems < startIndex)
		{
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}
	}

	/// <summary>
	/// Finds the visible item range from the clip offset and moves the bar just enough to bring the
	/// item into view. For example, with 20 items and 3 visible, one item equals 1/17 of the bar
	/// value. If the view spans items 5..7, a target of 10 adds 3/17.
	/// </summary>
	public void AdjustScrollBarPositionForItemMeta(Ins_PageDesign_PageItemMeta itemMeta)
	{
		if (m_itemHeight == 0 || m_totalHeight == 0)
			return;

		int itemIndex = m_pageMetaList.IndexOf(itemMeta);
		int onepageNum = Mathf.CeilToInt((float)m_scrollViewHeight / m_itemHeight);
		if (onepageNum < 1)
			onepageNum = 1;
		float facot = m_numOfItems - onepageNum;
		float currentMinItemIndex = -uiPanel.clipOffset.y / m_itemHeight;
		float currentMaxItemIndex = currentMinItemIndex + (float)m_scrollViewHeight / m_itemHeight - 1;

		int ceilCAIndex = Mathf.CeilToInt(currentMinItemIndex);
		int floorCBIndex = Mathf.FloorToInt(currentMaxItemIndex);

		if (itemIndex < ceilCAIndex)
			verticalScrollBar.value += (itemIndex - currentMinItemIndex) / facot;
		else if (itemIndex > floorCBIndex)
			verticalScrollBar.value += (itemIndex - currentMaxItemIndex) / facot;

		// When the bar fills the whole track, nothing can scroll, so the value is forced back to
		// the top.
		if (verticalScrollBar.barSize == 1)
			verticalScrollBar.value = 0;
	}

	void OnScrollViewMove()
	{
		// If the content is shorter than the panel, it is snapped back to the top instead of
		// drifting.
		if (scrollView.GetComponent<UIPanel>().height > m_totalHeight)
		{
			uiPanel.clipOffset = Vector2.zero;
			uiPanel.transform.localPosition = Vector3.zero;
			verticalScrollBar.barSize = 1;
			verticalScrollBar.value = 0;
		}

		if (onScroll != null)
			onScroll();

		m_isNeedReDrawAll = true;
	}

	void OnHandleVerticalScrollBarValueChanged()
	{
		// Maps a bar value of 0..1 to a clip offset of 0 down to -(total height - view height).
		// The panel's position is kept at the negated offset, the same pair that is reset to zero
		// together elsewhere.
		uiPanel.clipOffset = new Vector2(0, -verticalScrollBar.value * (m_totalHeight - scrollViewWidget.height));
		uiPanel.transform.localPosition = new Vector3(0, -uiPanel.clipOffset.y, 0);
		m_isNeedReDrawAll = true;
	}

	/// <summary>
	/// Any page change in InsData only schedules a rebuild, which the next Update performs.
	/// </summary>
	void OnHandlePageDataListModified()
	{
		m_isNeedRebuildAll = true;
	}

	/// <summary>
	/// Detaches from the current InsData before a new file replaces it.
	/// </summary>
	private void HandleOnPrepareOpenLDrawFile()
	{
		RemoveEventHandlerForInsData();
	}

	void AddEventHandlerForInsData()
	{
		if (_loadedFileService.LoadedFile == null || _loadedFileService.LoadedFile.InsData == null)
			return;
		_loadedFileService.LoadedFile.InsData.onPageDataChanged += OnHandlePageDataListModified;
	}

	void RemoveEventHandlerForInsData()
	{
		if (_loadedFileService.LoadedFile == null || _loadedFileService.LoadedFile.InsData == null)
			return;
		_loadedFileService.LoadedFile.InsData.onPageDataChanged -= OnHandlePageDataListModified;
	}

	/// <summary>
	/// Makes the first submodel active, which schedules a rebuild. A file without InsData gets a
	/// fresh one built from the file before the page-change handler is attached.
	/// </summary>
	private void HandleOnCompleteOpenModel()
	{
		ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
		
		// Init ins data if blank model
		if (_loadedFileService.LoadedFile.InsData == null)
		{
			var loadedFile = _loadedFileService.LoadedFile;
			loadedFile.InsData = new Ins_InsData();
			loadedFile.InsData.InitWithLDrawFile(loadedFile);
		}
		AddEventHandlerForInsData();
	}


	/// <summary>
	/// Refreshes only the cards currently in the pool.
	/// </summary>
	private void HandleOnUpdateStyle()
	{
		foreach (var pageItemTransform in currentVisiblePageCardItemList)
		{
			var pageItem = pageItemTransform.GetComponent<Ins_PageDesign_PageCardItem>();
			pageItem.UpdateAll();
		}
	}

	/// <summary>
	/// Like HandleOnUpdateStyle, but limited to visible cards whose meta is selected.
	/// </summary>
	public void OnUpdateLocalStyleForSelectedPages()
	{
		foreach (var pageItem in currentVisiblePageCardItemList.Select(tf => tf.GetComponent<Ins_PageDesign_PageCardItem>())
			         .Where(pageItem => pageItem.ItemMeta.IsSelected == true))
		{
			pageItem.UpdateAll();
		}
	}

	[SerializeField] [Tooltip("Prefab for Page Card on the Page Design")]
	private GameObject _pageCardItemPrefab;

	public UIFlow flowlayout;
	public UIScrollView scrollView;
	public UIWidget scrollViewWidget;
	public UIScrollBar verticalScrollBar;
	public UIPanel uiPanel;
	public UIWidget info;

	/// <summary>
	/// Page order for the whole list. After UpdatePageCardMetaList, m_pageCardMetaList has the same
	/// count and order.
	/// </summary>
	private List<Ins_PageDesign_PageItemMeta> m_pageMetaList = new List<Ins_PageDesign_PageItemMeta>();
	public List<Ins_PageDesign_PageCardItemMeta> m_pageCardMetaList = new List<Ins_PageDesign_PageCardItemMeta>();
	private List<Ins_PageDesign_PageCardItemMeta> currentVisibleMetaList = new List<Ins_PageDesign_PageCardItemMeta>();

	private List<Transform> currentVisiblePageCardItemList = new List<Transform>();

	public List<Ins_PageDesign_PageCardItemMeta> m_selectedPageCardMetaList =
		new List<Ins_PageDesign_PageCardItemMeta>();

	/// <summary>
	/// Lets card metas be reused across rebuilds. It is refilled after every
	/// UpdatePageCardMetaList.
	/// </summary>
	private Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta> pageItemMetaToCardItemDic =
		new Dictionary<Ins_PageDesign_PageItemMeta, Ins_PageDesign_PageCardItemMeta>();

	/// <summary>
	/// Lets page metas be reused across rebuilds. It is refilled at the end of RebuildPageMetaList.
	/// </summary>
	private Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta> pageItemDataToPageItemMetaDic =
		new Dictionary<Ins_PageItemData, Ins_PageDesign_PageItemMeta>();

	public delegate void VoidDelegate();

	public static VoidDelegate onChangedPageCardList;
	public static VoidDelegate onChangedCurrentPageCard;

	public delegate void MultipleSelectionDelegate(ref List<Ins_PageDesign_PageCardItemMeta> selectedList);

	/// <summary>
	/// Static, so subscribers are shared across all instances. It may fire more than once per
	/// click.
	/// </summary>
	public static MultipleSelectionDelegate onChangedMultipleSelection;

	public static VoidDelegate onScroll;

	public static List<EventDelegate> onPrepareClearSelection = new List<EventDelegate>();

	public static Ins_PageDesign_PageCardList Current;

	private int m_scrollViewHeight;
	/// <summary>
	/// Holds 3 until CalculateHeightOfItems sets the real card count.
	/// </summary>
	private int m_numOfItems = 3;
	private int m_totalHeight;
	private int m_itemHeight;
	/// <summary>
	/// Static texture size from SetSize, shared by every instance.
	/// </summary>
	public static int s_TextureWidth;
	public static int s_TextureHeight;
	bool m_isStarted;
	bool m_isNeedReDrawAll;
	bool m_isNeedRebuildAll;
	bool m_isNeedToRecalucateItemsHeight;
	bool m_isNeedToScrollToCurrentPage;

	LDrawModel m_activeModel;
	Ins_PageDesign_PageCardItemMeta m_shiftSelectionStartedFrom;
	Ins_PageDesign_PageCardItemMeta m_CurrentPageCardMeta;
}
