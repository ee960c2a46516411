/*
 * Shows one row pairing a part that is missing with the part chosen to replace it, each with an
 * ID, a description and an image. Assigning Data re-renders both halves: UpdateUI cancels any
 * image loads still running, creates a fresh token and starts one async load per half. The missing
 * part's picture comes from the web cache by URL, and the replacement's comes from the thumbnail
 * generator. Clicking the replacement area opens a dropdown from the factory, and choosing an
 * option writes it back into the data, re-renders and publishes it through SelectedReplacement.
 * Dispose cancels pending loads and hides any open dropdown.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Script.Services;
using Script.Supports;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
	public class ReplacementItemViewComponent : IReplacementItemViewComponent, IToolkitViewComponent
	{
		private readonly IPartDesignerService _partDesignerService;
		private readonly IReplacePartsDropdown.Factory _replacePartsDropdownViewFactory;
		private readonly IThumbnailGenerator _thumbnailGenerator;
		private readonly ITooltipService _tooltipService;
		private readonly IWebCache<Texture2D> _webCache;
		private readonly IURLOpener _urlOpener;

		private IReplacementItemViewComponent.InitializationData _data;

		private TooltipManipulator _missingPartDescriptionTooltipManipulator;
		private CursorManipulator _missingPartIDCursorLinkManipulator;
		private TooltipManipulator _missingPartIDTooltipManipulator;
		private TooltipManipulator _replacementPartDescriptionTooltipManipulator;
		private CursorManipulator _replacementPartIDCursorLinkManipulator;
		private TooltipManipulator _replacementPartIDTooltipManipulator;

		/// <summary>
		/// Holds the token for the image loads of the current render; UpdateUI replaces it each
		/// time, so loads begun for earlier data see cancellation and leave the elements alone.
		/// </summary>
		private CancellationTokenSource _fetchImagesCancellationTokenSource;

		/// <summary>
		/// Style classes toggled on an image element to show the "no replacement", "skip
		/// replacement" and "no image" states instead of a texture.
		/// </summary>
		public const string NoReplacementImageClassName = "replace-part-item__image--no-replacement";
		public const string SkipReplacementImageClassName = "replace-part-item__image--skip-replacement";
		public const string NoImageForPartClassName = "replace-part-item__image--none";

		[VisualElementReference] public VisualElement MissingPartContainer { get; private set; }
		[VisualElementReference] public LoadingSpinner MissingPartLoadingSpinner { get; private set; }
		[VisualElementReference] public Label MissingPartID { get; private set; }
		[VisualElementReference] public Label MissingPartDescription { get; private set; }
		[VisualElementReference] public VisualElement MissingPartImage { get; private set; }
		[VisualElementReference] public VisualElement ReplacementPartContainer { get; private set; }
		[VisualElementReference] public LoadingSpinner ReplacementPartLoadingSpinner { get; private set; }
		[VisualElementReference] public Label ReplacementPartID { get; private set; }
		[VisualElementReference] public Label ReplacementPartDescription { get; private set; }
		[VisualElementReference] public VisualElement ReplacementPartImage { get; private set; }
		[VisualElementReference] public VisualElement CustomPartBadge { get; private set; }

		public IReplacePartsDropdown ReplacementOptionsDropdownView { get; private set; }

		/// <summary>
		/// Width and height of replacement thumbnails, passed to the thumbnail generator.
		/// </summary>
		private readonly Vector2Int _thumbnailSize = new(80, 60);

		public ReplacementItemViewComponent(VisualElement rootElement, IReplacementItemViewComponent.InitializationData data,
		                                    ITooltipService tooltipService, IPartDesignerService partDesignerService,
		                                    IThumbnailGenerator thumbnailGenerator,
		                                    IReplacePartsDropdown.Factory replacePartsDropdownViewFactory,
		                                    IWebCache<Texture2D> webCache, IURLOpener urlOpener)
		{
			RootElement = rootElement;
			_tooltipService = tooltipService;
			_partDesignerService = partDesignerService;
			_thumbnailGenerator = thumbnailGenerator;
			_replacePartsDropdownViewFactory = replacePartsDropdownViewFactory;
			_webCache = webCache;
			_urlOpener = urlOpener;

			// Created before Data is assigned so the first UpdateUI has a source to cancel and
			// replace.
			_fetchImagesCancellationTokenSource = new();

			VisualElementUtility.GetVisualElementReferences(this, RootElement);
			// Both halves start with the spinner showing and the image hidden until their async
			// loads finish.
			ReplacementPartImage.style.display = DisplayStyle.None;
			MissingPartImage.style.display = DisplayStyle.None;
			MissingPartLoadingSpinner.style.display = DisplayStyle.Flex;
			ReplacementPartLoadingSpinner.style.display = DisplayStyle.Flex;

			// Must come before Data is set, because the Data setter calls UpdateUI, which writes
			// to these manipulators.
			InitializeManipulators();
			Data = data;

			ReplacementPartContainer.RegisterCallback<ClickEvent>(OnClickReplacementPartContainer);

			SelectedReplacement = new ObservableValue<PartItemData?>();
			// Seeds the initial replacement without notifying listeners, so only picks made in the
			// dropdown raise a change.
			SelectedReplacement.SetValueWithoutNotify(data.ReplacementPart);
		}

		public void Dispose()
		{
			// Cancels image loads still in flight, so none of them writes to the elements after
			// disposal.
			_fetchImagesCancellationTokenSource.Cancel();
			
			ReplacementOptionsDropdownView?.Hide(false);
			ReplacementOptionsDropdownView = null;
		}

		public IReplacementItemViewComponent.InitializationData Data
		{
			get => _data;
			set
			{
				// Every assignment re-renders both halves and restarts their image loads, even
				// when the new value equals the old one.
				_data = value;
				UpdateUI();
			}
		}

		public IObservableValue<PartItemData?> SelectedReplacement { get; }

		public VisualElement RootElement { get; }

		private void InitializeManipulators()
		{
			_missingPartIDTooltipManipulator = new(_tooltipService);
			MissingPartID.AddManipulator(_missingPartIDTooltipManipulator);

			_missingPartDescriptionTooltipManipulator = new(_tooltipService);
			MissingPartDescription.AddManipulator(_missingPartDescriptionTooltipManipulator);
			_missingPartIDCursorLinkManipulator = new(MouseCursorManager.MouseState.Link);

			_replacementPartIDTooltipManipulator = new(_tooltipService);
			ReplacementPartID.AddManipulator(_replacementPartIDTooltipManipulator);

			_replacementPartDescriptionTooltipManipulator = new TooltipManipulator(_tooltipService);
			ReplacementPartDescription.AddManipulator(_replacementPartDescriptionTooltipManipulator);

			_replacementPartIDCursorLinkManipulator = new(MouseCursorManager.MouseState.Link);
		}

		private void UpdateUI()
		{
			// Cancels and disposes the previous token before creating a new one, so only the loads
			// started below can update the images.
			_fetchImagesCancellationTokenSource?.Cancel();
			_fetchImagesCancellationTokenSource?.Dispose();
			_fetchImagesCancellationTokenSource = new();
			
			UpdateMissingPartVisualElements(_data.MissingPart, _fetchImagesCancellationTokenSource.Token);
			UpdateReplacementPartVisualElements(_data.ReplacementPart, _fetchImagesCancellationTokenSource.Token);
		}

		private void UpdateReplacementPartVisualElements(PartItemData? replacement,
		                                                 CancellationToken cancellationToken)
		{
			// A null replacement is shown as one of two sentinel entries:
			// NoSuggestedReplacementData when there are zero suggestions, otherwise
			// SkipReplacingPart. For example, with three suggestions and nothing chosen, the row
			// shows the "skip" state.
			var partItemData = replacement == null
				                   ? (_data.SuggestedReplacements.Length == 0
					                      ? PartItemData.NoSuggestedReplacementData
					                      : PartItemData.SkipReplacingPart)
				                   : replacement.Value;
			UpdateReplacementPartText(partItemData);
			UpdateCustomPartBadge(partItemData);

			// Fire-and-forget: the method returns before the thumbnail arrives, and the token
			// decides whether the result is still applied.
			UpdateReplacementPartVisualElementsAsync(partItemData, ReplacementPartImage,
			                                         ReplacementPartLoadingSpinner, cancellationToken).Forget();
		}

		private void UpdateCustomPartBadge(PartItemData replacementPart)
		{
			CustomPartBadge.style.display = replacementPart.IsCustomPart ? DisplayStyle.Flex : DisplayStyle.None;
		}

		private void UpdateReplacementPartText(PartItemData replacementPart)
		{
			string replacementPartIDText;
			if (!replacementPart.IsCustomPart)
			{
				replacementPartIDText = replacementPart.ID;
			}
			else
			{
				// Custom parts show their file name with the last four characters removed, so the
				// name must be at least four characters long.
				replacementPartIDText = replacementPart.LDrawFileName.Substring(0, replacementPart.LDrawFileName.Length - 4);
			}

			ReplacementPartID.text = replacementPartIDText;
			UpdateTooltipAndCursorManipulator(_replacementPartIDTooltipManipulator,
			                                  _replacementPartIDCursorLinkManipulator, ReplacementPartID,
			                                  replacementPartIDText, replacementPart.CatalogURL);
			ReplacementPartDescription.text = replacementPart.Description;
			_replacementPartDescriptionTooltipManipulator.TooltipText = replacementPart.Description;
		}

		private void UpdateMissingPartVisualElements(PartItemData missingPart, CancellationToken cancellationToken)
		{
			MissingPartID.text = missingPart.ID;
			UpdateTooltipAndCursorManipulator(_missingPartIDTooltipManipulator, _missingPartIDCursorLinkManipulator,
			                                  MissingPartID, missingPart.ID, missingPart.CatalogURL);
			MissingPartDescription.text = missingPart.Description;
			_missingPartDescriptionTooltipManipulator.TooltipText = missingPart.Description;

			UpdateMissingPartVisualElementsAsync(missingPart, MissingPartImage, MissingPartLoadingSpinner,
			                                     cancellationToken).Forget();
		}

		/// <summary>
		/// Shared by the ID labels of both halves. It sets the tooltip to the plain ID and, when a
		/// URL is present, turns the label into a link with a link cursor and a click handler that
		/// receives the URL as its argument.
		/// </summary>
		private void UpdateTooltipAndCursorManipulator(TooltipManipulator tooltipManipulator,
		                                               CursorManipulator cursorManipulator, Label partID,
		                                               string tooltipText, string url)
		{
			tooltipManipulator.TooltipText = tooltipText;
			if (!string.IsNullOrEmpty(url))
			{
				cursorManipulator.target = partID;
				partID.RegisterCallback<ClickEvent, string>(OnClickPartID, url);
				partID.text = VisualElementUtility.FormatLabelLinkOpeningTag(url) + tooltipText + "</u></color></link>";
			}
			else
			{
				cursorManipulator.target = null;
				// Removing the handler when the URL is empty stops a label reused for a part
				// without a URL from still opening the previous part's link.
				partID.UnregisterCallback<ClickEvent, string>(OnClickPartID);
				partID.text = tooltipText;
			}
		}

		private async UniTaskVoid UpdateReplacementPartVisualElementsAsync(PartItemData partItemData,
		                                                                   VisualElement imageElement,
		                                                                   LoadingSpinner loadingSpinner,
		                                                                   CancellationToken cancellationToken)
		{
			// The same element is reused across renders, so all three state classes and any old
			// texture are cleared before the new state is applied.
			imageElement.SetContainsClass(ReplacementItemViewComponent.SkipReplacementImageClassName, false);
			imageElement.SetContainsClass(ReplacementItemViewComponent.NoReplacementImageClassName, false);
			imageElement.SetContainsClass(ReplacementItemViewComponent.NoImageForPartClassName, false);
			imageElement.style.backgroundImage = StyleKeyword.Null;


			// The sentinel entries have no part to render, so they show their state class at once
			// and skip the thumbnail generator.
			if (partItemData.Equals(PartItemData.SkipReplacingPart))
			{
				imageElement.SetContainsClass(ReplacementItemViewComponent.SkipReplacementImageClassName, true);
				imageElement.style.display = DisplayStyle.Flex;
				loadingSpinner.style.display = DisplayStyle.None;
				return;
			}

			if (partItemData.Equals(PartItemData.NoSuggestedReplacementData))
			{
				imageElement.SetContainsClass(ReplacementItemViewComponent.NoReplacementImageClassName, true);
				imageElement.style.display = DisplayStyle.Flex;
				loadingSpinner.style.display = DisplayStyle.None;
				return;
			}

			var thumbnail = await _thumbnailGenerator.GetOrGenerateThumbnail(partItemData.LDrawFileName,
			                                                                 partItemData.LDrawColorCodeForPreview,
			                                                                 cancellationToken, _thumbnailSize.x,
			                                                                 _thumbnailSize.y);
			// A newer UpdateUI has taken over the element, so this stale result is dropped without
			// touching it.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			// A null thumbnail means the generator produced nothing for this part, so the "no
			// image" class replaces the texture.
			if (thumbnail == null)
			{
				imageElement.SetContainsClass(ReplacementItemViewComponent.NoImageForPartClassName, true);
			}
			else
			{
				imageElement.style.backgroundImage = new StyleBackground(thumbnail);
			}

			imageElement.style.display = DisplayStyle.Flex;
			loadingSpinner.style.display = DisplayStyle.None;
		}

		private async UniTaskVoid UpdateMissingPartVisualElementsAsync(PartItemData partItemData,
		                                                               VisualElement imageElement,
		                                                               LoadingSpinner loadingSpinner,
		                                                               CancellationToken cancellationToken)
		{
			imageElement.SetContainsClass(ReplacementItemViewComponent.SkipReplacementImageClassName, false);
			imageElement.SetContainsClass(ReplacementItemViewComponent.NoReplacementImageClassName, false);
			imageElement.SetContainsClass(ReplacementItemViewComponent.NoImageForPartClassName, false);
			imageElement.style.backgroundImage = StyleKeyword.Null;

			switch (partItemData.ImageURL)
			{
				// A null ImageURL keeps the spinner visible and the image hidden, while an empty
				// string is treated as "this part has no image" and shows the "no image" class.
				case null:
					imageElement.style.display = DisplayStyle.None;
					loadingSpinner.style.display = DisplayStyle.Flex;
					return;
				case "":
					imageElement.SetContainsClass(ReplacementItemViewComponent.NoImageForPartClassName, true);
					imageElement.style.display = DisplayStyle.Flex;
					loadingSpinner.style.display = DisplayStyle.None;
					return;
			}

			// The download gets no token, so cancellation is only checked after it finishes, and a
			// stale result is then discarded.
			var texture = await _webCache.GetOrDownload(partItemData.ImageURL);
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			if (texture == null)
			{
				imageElement.SetContainsClass(ReplacementItemViewComponent.NoImageForPartClassName, true);
			}
			else
			{
				imageElement.style.backgroundImage = new StyleBackground(texture);
			}

			imageElement.style.display = DisplayStyle.Flex;
			loadingSpinner.style.display = DisplayStyle.None;
		}

		private void OnClickReplacementPartContainer(ClickEvent clickEvent)
		{
			// The dropdown is built only when no instance is held, from the current suggestions
			// and custom parts, so its options reflect the data at the time it opens.
			if (ReplacementOptionsDropdownView == null)
			{
				IReplacePartsDropdown.InitializationData data = new IReplacePartsDropdown.InitializationData()
				{
					SuggestedReplacements = _data.SuggestedReplacements,
					AllCustomParts = _data.AllCustomParts
				};
				
				ReplacementOptionsDropdownView = _replacePartsDropdownViewFactory.Create(data);
				ReplacementOptionsDropdownView.OpenPartDesigner += OnClickCreateCustomParts;
				ReplacementOptionsDropdownView.ReplacementOptionSelected += OnClickReplacementPart;
			}

			ReplacementOptionsDropdownView.Closed += HandleDropdownHidden;
			// Positions the dropdown against the container's on-screen bounds.
			ReplacementOptionsDropdownView.DropDown(ReplacementPartContainer.worldBound);

			// Stops the click from travelling further up the tree after the dropdown has opened.
			clickEvent.StopPropagation();
		}

		private void HandleDropdownHidden(bool giveFocusBack)
		{
			if (giveFocusBack)
			{
				ReplacementPartContainer.Focus();
			}

			// Drops the closed dropdown so the next click builds a fresh one with up-to-date
			// options.
			ReplacementOptionsDropdownView = null;
		}

		private void OnClickReplacementPart(PartItemData selectedPart)
		{
			// Update model
			_data.ReplacementPart = selectedPart;
			// Re-renders before publishing, so listeners of SelectedReplacement see the row
			// already updated; this also restarts the missing part's image load.
			UpdateUI();

			// Both sentinel entries are published as null, so listeners receive either a real part
			// or null for "no replacement".
			SelectedReplacement.Value = selectedPart.Equals(PartItemData.SkipReplacingPart) ||
			                            selectedPart.Equals(PartItemData.NoSuggestedReplacementData)
				                            ? null
				                            : selectedPart;
		}

		private void OnClickPartID(ClickEvent clickEvent, string url)
		{
			// Keeps a click on a linked ID from reaching other click handlers, so it only opens
			// the URL.
			clickEvent.StopImmediatePropagation();
			_urlOpener.OpenURL(url);
		}

		private void OnClickCreateCustomParts()
		{
			_partDesignerService.OpenPartDesigner();
		}

		public class Factory : PlaceholderFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>
		{ }
	}
}
