/*
 * Specializes the paged handler for UserModel items shown in My Studio list views. Controllers are
 * built by a factory that is given a shared texture cache and keyed by ModelId.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.NorveVik.Models.Gallery;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
	public class PagedMyStudioModelHandler : PagedModelHandler<UserModel, IMyStudioItemViewComponent, IMyStudioItemController>
	{
		private readonly IMyStudioItemController.Factory _myStudioItemControllerFactory;
		private readonly IWebCache<Texture2D> _textureCache;

		/// <summary>
		/// The base gets PageSize 0, InitialPageCount 1 and AdditionalPageCount 0. So only page 1
		/// loads, FetchMoreModels requests nothing, and every page is copied from index 0. The null
		/// controller and ID functions are filled in by the body.
		/// </summary>
		public PagedMyStudioModelHandler(
			IMyStudioItemController.Factory myStudioItemControllerFactory,
			IVirtualListViewComponent<IMyStudioItemViewComponent> listViewComponent,
			IWebCache<Texture2D> textureCache,
			Action<bool> changeLoadingStateAction,
			Action<UserModel> openDetailsAction,
			Action<int?> setTotalItemCountAction,
			Func<List<int>, int, UniTask<ModelResult<UserModel>>> getModelsFunc)
		: base(null, listViewComponent, changeLoadingStateAction, openDetailsAction, setTotalItemCountAction, getModelsFunc, null, 0, 1, 0)
		{
			_myStudioItemControllerFactory = myStudioItemControllerFactory;
			CreateControllerFunc = CreateController;
			// Controllers are shared per ModelId, so two entries with the same ModelId share one
			// controller.
			GetModelIdFunc = model => model.ModelId;
			_textureCache = textureCache;
		}

		private IMyStudioItemController CreateController(UserModel model)
		{
			return _myStudioItemControllerFactory.Create(model, _textureCache);
		}
	}
}
