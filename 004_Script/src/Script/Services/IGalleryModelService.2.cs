using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PriviNex.Studio.Connectivity.Runtime;
using Studio.NorveVik;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Gallery;
using Ionic.Zip;
using Script.DataModels;
using Script.Interface;
using Cysharp.Threading.Tasks;

namespace Script.Services
{
	public interface IGalleryModelService
	{
		/// <summary>
		/// Sort defaults differ per call: ModelName here, CreatedDate for staff picks, ModifiedDate
		/// for my models.
		/// </summary>
		UniTask<UserModelList> GetModelsAsync(int page, int pageSize,
		SortType sortType = SortType.ModelName,
		SortOrder sortOrder = SortOrder.Ascending,
		PublishedFilter publishedFilter = PublishedFilter.NonDirect,
		VisibilityFilter visibilityFilter = VisibilityFilter.All,
		CategoryFilter categoryFilter = CategoryFilter.All,
		string searchText = "",
		CancellationToken cancellationToken = default);

		/// <summary>
		/// Has no category filter, and visibility defaults to default(VisibilityFilter) rather than
		/// All.
		/// </summary>
		UniTask<UserModelList> GetStaffPickedModelsAsync(int page, int pageSize,
		SortType sortType = SortType.CreatedDate,
		SortOrder sortOrder = SortOrder.Ascending,
		PublishedFilter publishedFilter = PublishedFilter.NonDirect,
		VisibilityFilter visibilityFilter = default,
		string searchText = "",
		CancellationToken cancellationToken = default);

		/// <summary>
		/// One call checks many model ids.
		/// </summary>
		UniTask<bool[]> AreLikedAsync(List<int> modelIds, CancellationToken cancellationToken = default);

		/// <summary>
		/// publishedFilter comes before sortType here, the reverse of GetModelsAsync, so positional
		/// arguments must not be copied between the two.
		/// </summary>
		UniTask<UserModelList> GetMyLikedModelsAsync(int page, int pageSize, 
		PublishedFilter publishedFilter = PublishedFilter.NonDirect,
		SortType sortType = SortType.ModelName,
		SortOrder sortOrder = SortOrder.Ascending,
		VisibilityFilter visibilityFilter = VisibilityFilter.All,
		CategoryFilter categoryFilter = CategoryFilter.All,
		string searchText = "",
		CancellationToken cancellationToken = default);

		/// <summary>
		/// newLikeStatus sets the state outright, true to like and false to unlike.
		/// </summary>
		UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, CancellationToken cancellationToken = default);
		
		/// <summary>
		/// Uses the local MyModelsSortType and MyModelPublishStatus rather than the API's SortType
		/// and filters.
		/// </summary>
		UniTask<UserModelList> GetMyModelsAsync(int page, int pageSize, 
		MyModelsSortType sortType = MyModelsSortType.ModifiedDate,
		SortOrder sortOrder = SortOrder.Ascending,
		MyModelPublishStatus publishStatus = MyModelPublishStatus.All,
		CancellationToken cancellationToken = default);

		UniTask DownloadModelAsync(int modelId, string path, CancellationToken cancellationToken = default);

		UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default);

		UniTask ViewGalleryModelAsync(int modelId, CancellationToken cancellationToken = default);
	}
}
