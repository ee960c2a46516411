/*
 * Fills the home screen's set details tab: each load resets the view, writes the header data and
 * then fills in the content counts, physical data, images, instruction links and the part list.
 * All async loads of one set share a single CancellationTokenSource, which the next load cancels
 * and replaces. The part list is a virtual list that calls the bind and unbind handlers per
 * visible row, and a map from part to bound row lets a late thumbnail download reach only a row
 * that still shows that part. Several steps read _viewComponent.Data, change fields and assign it
 * back.
 */
#nullable enable annotations
using Cysharp.Threading.Tasks;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.NorveVik.Models.Affiliate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
	public partial class HomeScreenLEGOSetDetailsTabController : IHomeScreenLEGOSetDetailsTabController, ITabListener
	{
		readonly IHomeScreenController _homeScreenController;
		readonly IHomeScreenLEGOSetDetailsTabViewComponent _viewComponent;
		readonly Services.IWebCache<Texture2D> _textureCache;
		readonly ILEGOSetInfoService _setInfoService;
		readonly ILEGOSetImportService _setImportService;
		readonly Services.Mapping.IPartInfoMapper _partInfoMapper;
		/// <summary>
		/// Belongs to the latest load. BindPartListItem reads its token, so rows are expected to
		/// bind only after a load has set it.
		/// </summary>
		CancellationTokenSource? _cancellationTokenSource;

		public LEGOSetInfo? SetInfo { get; private set; }
		/// <summary>
		/// Assigned by CreateParts on each load; list row indexes refer to its sorted order.
		/// </summary>
		List<LEGOSetPartInfo> _parts = null!;
		/// <summary>
		/// Parts whose rows are bound right now, kept so LoadPartImage can find the row still
		/// showing a part.
		/// </summary>
		readonly Dictionary<LEGOSetPartInfo, ILEGOSetPartListItemViewComponent> _partViewComponents = new();

		/// <summary>
		/// The stats options include minifigures and parts out sets and extra parts are left out.
		/// The list options part everything out, drop stickers, extras and alternates, and use
		/// counterparts.
		/// </summary>
		static readonly LEGOSetPartOutOptions s_PartOutOptionsForContentStats = new()
		{
			MinifigHandling = LEGOSetPartOutHandling.Include,
			SetHandling = LEGOSetPartOutHandling.PartOut,
			MissingPartsHandling = LEGOSetPartOutHandling.Include,
			SpruePartHandling = LEGOSetPartOutHandling.Include,
			IncludeStickers = true,
			IncludeExtraParts = false,
		},
		s_PartOutOptionsForPartList = new()
		{
			MinifigHandling = LEGOSetPartOutHandling.PartOut,
			SetHandling = LEGOSetPartOutHandling.PartOut,
			MissingPartsHandling = LEGOSetPartOutHandling.PartOut,
			SpruePartHandling = LEGOSetPartOutHandling.PartOut,
			IncludeStickers = false,
			IncludeExtraParts = false,
			IncludeAlternateItems = false,
			CounterpartHandling = LEGOSetCounterpartHandling.UseCounterpart,
		};

		public HomeScreenLEGOSetDetailsTabController(IHomeScreenController homeScreenController,
			IHomeScreenLEGOSetDetailsTabViewComponent viewComponent,
			Services.IWebCache<Texture2D> textureCache,
			ILEGOSetInfoService setInfoService,
			ILEGOSetImportService setImportService,
			Services.Mapping.IPartInfoMapper partInfoMapper)
		{
			_homeScreenController = homeScreenController;
			_viewComponent = viewComponent;
			_textureCache = textureCache;
			_setInfoService = setInfoService;
			_setImportService = setImportService;
			_partInfoMapper = partInfoMapper;

			// Forget starts the import without awaiting it; ImportSetAsync catches and logs its
			// own errors.
			_viewComponent.ImportAsPartsButtonClicked += () => ImportSetAsync(false).Forget();
			_viewComponent.ImportAsPaletteButtonClicked += () => ImportSetAsync(true).Forget();
			// The part list calls these as rows come into and leave view.
			_viewComponent.PartList.BindAction = BindPartListItem;
			_viewComponent.PartList.UnbindAction = UnbindPartListItem;
		}

		#region Interface ITabListener
		public void Activate()
		{
			// Nothing to do
		}

		public void Deactivate()
		{
			// Nothing to do
		}
		#endregion

		#region Interface IHomeScreenLEGOSetDetailsTabController
		public async UniTask LoadLEGOSetDetailsAsync(LEGOSetInfo setInfo)
		{
			// Cancelling stops the previous set's pending loads from writing into the view. The
			// local copy keeps this call's token even after a later load replaces the field.
			_cancellationTokenSource?.Cancel();
			_cancellationTokenSource?.Dispose();
			var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();

			// Cleared so the previous set's items don't stay visible while the new loads run.
			_viewComponent.InstructionLinkList.ClearItems();
			_viewComponent.PartList.Clear();
			_viewComponent.ModelImageSlideShow.Slides = null;

			SetInfo = setInfo;

			var initData = new IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData
			{
				Name = setInfo.SetName,
				SetNumber = setInfo.SetNumber,
				YearReleased = setInfo.ReleaseYear,
			};
			// Later steps read this Data and add their own fields to it.
			_viewComponent.Data = initData;

			// Contents and parts are filled in before this method returns. The other three loads
			// run concurrently and are never awaited, so their exceptions, including the
			// TaskCanceledException thrown on cancel, don't reach the caller.
			LoadSetContents(setInfo);
			LoadSetPhysicalDataAsync(setInfo.SetNumber, cancellationTokenSource.Token).Forget();
			LoadSetImagesAsync(setInfo, cancellationTokenSource.Token).Forget();
			LoadSetInstructionsAsync(setInfo.SetNumber, cancellationTokenSource.Token).Forget();
			LoadParts(setInfo, cancellationTokenSource.Token);
		}
		#endregion

		async UniTaskVoid ImportSetAsync(bool asPalette)
		{
			try
			{
				// IsInstanceOfType also matches subclasses. If no method matches, First throws
				// InvalidOperationException, which the catch below logs.
				var desiredImporter = asPalette ? typeof(LEGOSetImportMethodPalette) : typeof(LEGOSetImportMethodLooseParts);
				var importMethods = await _setImportService.GetImportMethodsAsync(SetInfo!);
				var importer = importMethods.First(m => desiredImporter.IsInstanceOfType(m));

				// The callback given to the import service creates a new file and then yields one
				// frame before it returns.
				await _setImportService.ImportInteractivelyAsync(SetInfo!, importer, null, async () =>
				{
					await _homeScreenController.CreateNewFile();
					await UniTask.Yield();
				});
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to import LEGO Set: " + _viewComponent.Data.SetNumber);
				Debug.LogException(ex);
			}
		}

		async UniTask LoadSetPhysicalDataAsync(string setNumber, CancellationToken cancellationToken)
		{
			// SetInfo is read before the first await, so it is the set this load began with. Data
			// is read only after the await, so fields that other steps set in the meantime are
			// kept, and only the first result is used.
			var physicalInfo = await _setInfoService.GetSetPhysicalInfoAsync(new[] { SetInfo!.SetNumber }, cancellationToken);

			var data = _viewComponent.Data;
			data.Name = physicalInfo[0].Name;
			data.WeightInGrams = (float)physicalInfo[0].Weight;
			data.DimensionsInCm = new Vector3((float)physicalInfo[0].DimensionX, (float)physicalInfo[0].DimensionY, (float)physicalInfo[0].DimensionZ);
			_viewComponent.Data = data;
		}

		/// <summary>
		/// Counts the set's contents: the sets it holds, its minifigures kept whole and its other
		/// parts.
		/// </summary>
		void LoadSetContents(LEGOSetInfo setInfo)
		{
			// Compares the item's type string with the enum name, ignoring case; an item with a
			// null Item never matches.
			static bool IsOfType(SubsetItem item, Studio.NorveVik.Enums.BLItemType type) =>
				string.Equals(item.Item?.Type, type.ToString(), StringComparison.OrdinalIgnoreCase);

			var data = _viewComponent.Data;
			// Counted from the raw subset entries; null Parts gives 0 and null Entries are
			// skipped. For example, two SET entries with quantities 1 and 2 give SetCount 3.
			data.SetCount = setInfo.SubsetInfo.Parts?.SelectMany(list => list.Entries ?? Array.Empty<SubsetItem>())
				.Where(item => IsOfType(item, Studio.NorveVik.Enums.BLItemType.SET)).Sum(item => item.Quantity) ?? 0;
			data.MinifigureCount = 0;
			data.PartCount = 0;
			// For example, one minifigure result with TotalQuantity 2 and part results with 10 and
			// 5 give MinifigureCount 2 and PartCount 15.
			foreach (var result in setInfo.SubsetInfo.EnumerateSubsetInfo(s_PartOutOptionsForContentStats, _partInfoMapper))
			{
				if (IsOfType(result.Item, Studio.NorveVik.Enums.BLItemType.MINIFIG))
					data.MinifigureCount += result.TotalQuantity;
				else
					data.PartCount += result.TotalQuantity;
			}
			_viewComponent.Data = data;
		}

		void LoadParts(LEGOSetInfo setInfo, CancellationToken cancellationToken)
		{
			var initData = _viewComponent.Data;

			// Create parts
			CreateParts(setInfo.SubsetInfo, out var lotCount, out var lotCountMissing, cancellationToken);

			initData.TotalLotCount = lotCount;
			initData.LotCountNotInStudio = lotCountMissing;
			// Import is enabled only when the part list has at least one lot.
			initData.EnableImport = lotCount > 0;
			_viewComponent.Data = initData;
		}

		async UniTask LoadSetImagesAsync(LEGOSetInfo info, CancellationToken cancellationToken)
		{
			// Three slots exist first so that SetSlideData can fill each index as its download
			// finishes.
			_viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[3];
			_viewComponent.ModelImageSlideShow.CurrentSlide.Value = 0;

			// Slot indexes follow the URL order main, box, instructions.
			var slides = new List<ImageSlideData> { new(), new(), new() };

			await UniTask.WhenAll(
				LoadSingleSetImageAsync(info.MainImageURL, slides, 0, cancellationToken),
				LoadSingleSetImageAsync(info.BoxImageURL, slides, 1, cancellationToken),
				LoadSingleSetImageAsync(info.InstructionImageURL, slides, 2, cancellationToken)
			);

			// Runs only after all three downloads finish. It drops slides without a texture, so a
			// missing box image leaves main and instructions.
			slides.RemoveAll(s => s.Texture == null);
			_viewComponent.ModelImageSlideShow.Slides = slides.ToArray();
		}

		async UniTask LoadSingleSetImageAsync(string imageUrl, List<ImageSlideData> slides, int index, CancellationToken token)
		{
			var texture = await _textureCache.GetOrDownload(imageUrl);
			// Checked after the download so an earlier set's image can't land in the new set's
			// slideshow; the throw also ends WhenAll.
			if (token.IsCancellationRequested)
				throw new TaskCanceledException();
			if (texture == null)
				return;
			var img = new ImageSlideData
			{
				Texture = texture
			};
			slides[index] = img;
			_viewComponent.ModelImageSlideShow.SetSlideData(index, img);
		}

		async UniTask LoadSetInstructionsAsync(string setNumber, CancellationToken cancellationToken)
		{
			var instructions = await _setInfoService.GetBuildingInstructionsAsync(setNumber, cancellationToken);
			if (instructions == null)
				return;
			foreach (var file in instructions)
			{
				// One link per instruction file, shown without a cover until its image loads.
				var viewComponent = _viewComponent.InstructionLinkList.CreateItem(new ImageSlideData());
				LoadInstructionImage(viewComponent, file.CoverUrl, cancellationToken).Forget();
				viewComponent.Clicked += () =>
				{
					viewComponent.IsCurrent = false;
					Application.OpenURL(file.FileUrl);
				};
			}
		}

		async UniTask LoadInstructionImage(IImageSlideViewComponent viewComponent, string imageUrl, CancellationToken cancellationToken)
		{
			var texture = await _textureCache.GetOrDownload(imageUrl);
			if (cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();
			viewComponent.Data = new ImageSlideData
			{
				Texture = texture
			};
		}

		void CreateParts(Subset subset, out int lotCount, out int lotCountMissing, CancellationToken cancellationToken)
		{
			lotCount = 0;
			lotCountMissing = 0;

			// Prefixes the colour name, so "Red" and "Brick 2 x 4" become "Red Brick 2 x 4".
			_parts = new(_setInfoService.GetPartsForSubset(subset, s_PartOutOptionsForPartList));
			foreach (var part in _parts)
			{
				part.PartDescription = string.IsNullOrEmpty(part.ColorName) ? part.PartDescription : part.ColorName + " " + part.PartDescription;
			}

			// Parts without an LDraw number come first, then ordinal order by description, so
			// uppercase sorts before lowercase.
			_parts.Sort((p1, p2) =>
			{
				var p1Exists = !string.IsNullOrEmpty(p1.LDrawItemNumber);
				var p2Exists = !string.IsNullOrEmpty(p2.LDrawItemNumber);
				if (p1Exists && !p2Exists)
					return 1;
				if (!p1Exists && p2Exists)
					return -1;

				return string.Compare(p1.PartDescription, p2.PartDescription, StringComparison.Ordinal);
			});

			// Old bindings are cleared before the refresh rebinds rows to the new list.
			_partViewComponents.Clear();
			_viewComponent.PartList.ItemCount = _parts.Count;
			_viewComponent.PartList.Refresh();

			foreach (var partInfo in _parts)
			{
				// A lot counts as missing from Studio when it has no LDraw number or a negative
				// LDraw colour; lotCount ends equal to _parts.Count.
				var presentInStudio = !string.IsNullOrEmpty(partInfo.LDrawItemNumber) && partInfo.LDrawColorID >= 0;
				lotCount++;
				if (!presentInStudio) lotCountMissing++;
			}
		}

		#region Part ListView Handling
		void BindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
		{
			// Ignores indexes outside the current list, which can follow a list swap.
			if (index < 0 || index >= _parts.Count)
				return;
			var partInfo = _parts[index];
			// A reused row that binds to a new part leaves its old entry in the map until that
			// index is unbound.
			_partViewComponents[partInfo] = viewComponent;
			var initData = new ILEGOSetPartListItemViewComponent.InitializationData
			{
				PartNumber = partInfo.BLItemNumber,
				PartName = partInfo.PartDescription,
				BLColorID = partInfo.BLColorID,
				Quantity = partInfo.Quantity,
				ExistsInStudio = !string.IsNullOrEmpty(partInfo.LDrawItemNumber) && partInfo.LDrawColorID >= 0,
				CatalogURL = partInfo.CatalogURL,
			};
			// A cached thumbnail is shown at once; otherwise LoadPartImage fills it in later.
			if (_textureCache.TryGetFromCache(partInfo.ImageURL, out var tex))
			{
				initData.Thumbnail = tex;
			}

			viewComponent.Data = initData;
			if(initData.Thumbnail == null)
			{
				LoadPartImage(partInfo, _cancellationTokenSource!.Token).Forget();
			}
		}

		void UnbindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
		{
			if (index < 0 || index >= _parts.Count)
				return;
			var partInfo = _parts[index];
			_partViewComponents.Remove(partInfo);
		}

		async UniTask LoadPartImage(LEGOSetPartInfo partInfo, CancellationToken cancellationToken)
		{
			var texture = await _textureCache.GetOrDownload(partInfo.ImageURL);
			if (cancellationToken.IsCancellationRequested)
				throw new TaskCanceledException();
			// By the time the download ends the row may be unbound, so only a part that is still
			// bound gets the texture, and its other data fields are kept.
			if (!_partViewComponents.TryGetValue(partInfo, out var viewComponent))
				return;
			var initData = viewComponent.Data;
			initData.Thumbnail = texture;

			viewComponent.Data = initData;
		}
		#endregion
	}
}
