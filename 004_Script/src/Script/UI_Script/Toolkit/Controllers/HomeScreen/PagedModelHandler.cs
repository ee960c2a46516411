/*
 * Loads models page by page from an async fetch into a sparse array, and creates one controller
 * per model ID as a virtual list binds views to indices. Refresh either loads the initial pages or
 * restores the item count and scroll position that Deactivate saved, and FetchMoreModels continues
 * past the highest page started. Each refresh owns a CancellationTokenSource that Clear cancels,
 * so downloads still in flight for an old refresh stop before touching state. Pages are requested
 * 1-based and stored at offset (page - 1) * PageSize.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
	public class PagedModelHandler<TModel, TViewComponent, TController>
		where TViewComponent : class
		where TController : ISwappableController<TViewComponent>, IModelController, IDisposable
	{
		/// <summary>
		/// The handler takes over the list view's BindAction and UnbindAction, so the list calls
		/// back into it whenever a view is recycled.
		/// </summary>
		public PagedModelHandler(
			Func<TModel, TController> createControllerFunc,
			IVirtualListViewComponent<TViewComponent> listViewComponent,
			Action<bool> changeLoadingStateAction,
			Action<TModel> openDetailsAction,
			Action<int?> setTotalItemCountAction,
			Func<List<int>, int, UniTask<ModelResult<TModel>>> getModelsFunc,
			Func<TModel, object> getModelIdFunc,
			int pageSize,
			int initialPageCount,
			int additionalPageCount)
		{
			CreateControllerFunc = createControllerFunc;
			_listViewComponent = listViewComponent;
			ChangeLoadingStateAction = changeLoadingStateAction;
			OpenDetailsAction = openDetailsAction;
			SetTotalItemCountAction = setTotalItemCountAction;
			GetModelsFunc = getModelsFunc;
			GetModelIdFunc = getModelIdFunc;
			PageSize = pageSize;
			InitialPageCount = initialPageCount;
			AdditionalPageCount = additionalPageCount;

			listViewComponent.BindAction = ListViewBindAction;
			listViewComponent.UnbindAction = ListViewUnbindAction;
		}

		/// Accessible by subclasses.
		protected CancellationTokenSource RefreshGalleryCancellationToken { get; private set; }
		public int PageSize { get; }
		public int InitialPageCount { get; }
		public int AdditionalPageCount { get; }

		private readonly IVirtualListViewComponent<TViewComponent> _listViewComponent;
		/// <summary>
		/// Page numbers still in flight; the loading indicator stays on while this set is
		/// non-empty.
		/// </summary>
		private readonly HashSet<int> _pagesLoading = new HashSet<int>();

		/// <summary>
		/// Sparse array: entries for pages that have not arrived stay default, and binding skips
		/// them.
		/// </summary>
		private TModel[] _models;
		/// <summary>
		/// Highest page requested since the last Clear; FetchMoreModels continues from here.
		/// </summary>
		private int _maxPageStarted;
		private int _savedItemCount;
		private int _savedTotalItemCount;
		private float _savedScrollPosition;

		/// Accessible by subclasses.
		protected Func<TModel, TController> CreateControllerFunc;
		protected Action<bool> ChangeLoadingStateAction;
		protected Action<TModel> OpenDetailsAction;
		protected Action<int?> SetTotalItemCountAction;
		protected Func<List<int>, int, UniTask<ModelResult<TModel>>> GetModelsFunc;
		protected Func<TModel, object> GetModelIdFunc;

		/// <summary>
		/// Controllers are keyed by model ID and outlive view bindings, so a model scrolled back
		/// into view reuses its controller; ControllerBoundToView is the view-to-controller side of
		/// the current binding.
		/// </summary>
		protected readonly Dictionary<object, TController> ControllerByModelID = new Dictionary<object, TController>();
		protected readonly Dictionary<TViewComponent, TController> ControllerBoundToView = new Dictionary<TViewComponent, TController>();

		/// <summary>
		/// Recycled views arrive here still bound, so the old controller is detached first. An
		/// index whose page has not loaded leaves the view unbound. A controller shown elsewhere
		/// loses its old view mapping, which keeps each controller bound to at most one view.
		/// </summary>
		private void ListViewBindAction(TViewComponent view, int index)
		{
			if (ControllerBoundToView.TryGetValue(view, out var previousController))
			{
				previousController.ViewComponent = null;
				ControllerBoundToView.Remove(view);
			}

			if (_models == null || index < 0 || index >= _models.Length)
			{
				return;
			}

			var model = _models[index];
			if (model == null)
			{
				return;
			}

			var modelID = GetModelIdFunc(model);
			if (!ControllerByModelID.TryGetValue(modelID, out TController controller))
			{
				controller = CreateControllerFunc(model);
				controller.UpdateImage(default);
				// The lambda captures this model, so the details request always opens the model
				// the controller was created for.
				controller.OpenDetailsRequested += () => OpenDetailsAction?.Invoke(model);

				ControllerByModelID.Add(modelID, controller);
			}
			else if (controller.ViewComponent != null)
			{
				ControllerBoundToView.Remove(controller.ViewComponent);
			}

			ControllerBoundToView.Add(view, controller);
			controller.ViewComponent = view;
		}

		private void ListViewUnbindAction(TViewComponent view, int index)
		{
			if (!ControllerBoundToView.TryGetValue(view, out var controller))
			{
				return;
			}

			controller.ViewComponent = null;
			ControllerBoundToView.Remove(view);
		}

		/// <summary>
		/// The item count and scroll position are captured before Clear wipes the list, for a later
		/// Refresh(true) to restore.
		/// </summary>
		public void Deactivate()
		{
			_savedItemCount = _listViewComponent.ItemCount;
			_savedScrollPosition = _listViewComponent.ScrollPosition;

			Clear();
		}

		public void Clear()
		{
			foreach (var controller in ControllerByModelID.Values)
			{
				controller.Dispose();
			}

			_listViewComponent.Clear();
			ControllerByModelID.Clear();
			SetTotalItemCountAction?.Invoke(null);
			// Cancelling makes in-flight downloads throw after their fetch instead of writing into
			// the next refresh's state.
			RefreshGalleryCancellationToken?.Cancel();
			RefreshGalleryCancellationToken?.Dispose();
			RefreshGalleryCancellationToken = null;
			_models = null;
			_maxPageStarted = 0;
			_pagesLoading.Clear();
		}

		/// <summary>
		/// Restoring happens only when Deactivate saved a non-zero count and the caller asks for
		/// it; otherwise pages 1..InitialPageCount are requested.
		/// </summary>
		public void Refresh(bool loadSavedPosition)
		{
			var cts = RefreshGalleryCancellationToken = new CancellationTokenSource();

			if (_savedItemCount > 0 && loadSavedPosition)
			{
				LoadSavedPosition(cts).Forget();
			}
			else
			{
				LoadInitialPages(cts);
			}
		}

		/// <summary>
		/// Yields once before sizing the list and once more before applying the scroll position, so
		/// the refreshed list has had a frame first. Cancelling cts makes either yield throw, which
		/// ends the restore.
		/// </summary>
		private async UniTask LoadSavedPosition(CancellationTokenSource cts)
		{
			await UniTask.Yield(cts.Token);

			_listViewComponent.ItemCount = _savedItemCount;
			SetTotalItemCountAction?.Invoke(_savedTotalItemCount);
			_listViewComponent.Refresh();

			await UniTask.Yield(cts.Token);

			_listViewComponent.ScrollPosition = _savedScrollPosition;

			var scrollItemIndex = _listViewComponent.GetItemIndexForScrollPosition(_savedScrollPosition);
			// Example: PageSize 20, saved count 95, scroll index 45 gives scrollPage 2 and
			// maxPages 5, so pages 3, 4 and 5 are requested first, then 2 and 1.
			var scrollPage = PageSize > 0 ? scrollItemIndex / PageSize : 0;

			var maxPages = PageSize > 0 ? Mathf.CeilToInt((float)_savedItemCount / PageSize) : 1;

			// Preallocating to the saved count keeps every restored index valid while pages arrive
			// in any order.
			_models = new TModel[_savedItemCount];

			for (var i = scrollPage; i < maxPages; i++)
			{
				DownloadModels(i + 1, cts.Token).Forget();
			}

			for (var i = scrollPage - 1; i >= 0; i--)
			{
				DownloadModels(i + 1, cts.Token).Forget();
			}

			// Resetting makes the next Refresh(true) load the initial pages unless Deactivate
			// saves again.
			_savedItemCount = 0;
		}

		private void LoadInitialPages(CancellationTokenSource cts)
		{
			for (var page = 0; page < InitialPageCount; page++)
			{
				DownloadModels(page + 1, cts.Token).Forget();
			}
		}

		/// <summary>
		/// Needs a Refresh since the last Clear for the token. Example: _maxPageStarted 3 and
		/// AdditionalPageCount 2 request pages 4 and 5.
		/// </summary>
		public void FetchMoreModels()
		{
			var maxPage = _maxPageStarted + AdditionalPageCount;
			for (var page = _maxPageStarted + 1; page <= maxPage; page++)
			{
				DownloadModels(page, RefreshGalleryCancellationToken.Token).Forget();
			}
		}

		private async UniTask DownloadModels(int page, CancellationToken cancellationToken)
		{
			// Recorded before the await, so a FetchMoreModels call during the fetch skips this
			// page.
			_maxPageStarted = Mathf.Max(page, _maxPageStarted);

			ChangeLoadingStateAction?.Invoke(true);
			_pagesLoading.Add(page);

			try
			{
				var modelPage = await GetModelsFunc(new List<int> { page }, PageSize);

				// Throwing after the await skips every state update and runs only the finally
				// block.
				if (cancellationToken.IsCancellationRequested)
				{
					throw new System.Threading.Tasks.TaskCanceledException();
				}

				if (modelPage.ModelPages == null || !modelPage.ModelPages.TryGetValue(page, out var models))
				{
					return;
				}

				_savedTotalItemCount = modelPage.TotalCount;
				SetTotalItemCountAction?.Invoke(modelPage.TotalCount);

				if (models == null || models.Length <= 0)
				{
					return;
				}

				// Example: page 3, PageSize 20, 7 models gives 47, so the array grows to 47 and
				// the models land at indices 40..46. The array never shrinks.
				var newItemCount = ((page - 1) * PageSize) + models.Length;
				if (_models == null)
				{
					_models = new TModel[newItemCount];
				}
				else if (_models.Length < newItemCount)
				{
					Array.Resize(ref _models, newItemCount);
				}

				Array.Copy(models, 0, _models, (page - 1) * PageSize, models.Length);

				// The list length follows the array, including gaps from pages still loading.
				_listViewComponent.ItemCount = _models.Length;
				_listViewComponent.Refresh();

				_ = _listViewComponent.ItemCount;
			}
			finally
			{
				// A cancelled request's set was already cleared and may now hold a newer refresh's page.
				if (!cancellationToken.IsCancellationRequested)
				{
					_pagesLoading.Remove(page);
				}

				// Reports loading as false only when no page is still in flight.
				ChangeLoadingStateAction?.Invoke(_pagesLoading.Count > 0);
			}
		}
	}

	/// <summary>
	/// Result of one fetch: models keyed by the page number requested, plus the total item count
	/// reported with them.
	/// </summary>
	public struct ModelResult<TModel>
	{
		public int TotalCount { get; set; }
		public Dictionary<int, TModel[]> ModelPages { get; set; }
	}
}
