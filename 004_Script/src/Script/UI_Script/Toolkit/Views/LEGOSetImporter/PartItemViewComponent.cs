/*
 * Displays one part as a clickable list item with an ID label, a description and a lazily loaded
 * thumbnail. The constructor finds the child elements, attaches tooltips, fills the text and
 * starts with the loading spinner showing in place of the image. A caller must later call
 * InitializeImage to render the thumbnail through the thumbnail generator. Clicking anywhere on
 * the item raises Selected, while clicking a linked ID opens the part's catalog URL instead.
 */
using System.Threading;
using System.Threading.Tasks;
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
	public class PartItemViewComponent : IPartItemViewComponent
	{
		private readonly IURLOpener _urlOpener;
		private readonly ITooltipService _tooltipService;

		private CursorManipulator _cursorLinkManipulator;
		private PartItemData _data;
		private bool _thumbnailIsGenerating;

		private TooltipManipulator _descriptionTooltipManipulator;
		private TooltipManipulator _idTooltipManipulator;

		[VisualElementReference] public VisualElement Image { get; private set; }
		[VisualElementReference] public Label PartID { get; private set; }
		[VisualElementReference] public Label Description { get; private set; }
		[VisualElementReference] public LoadingSpinner LoadingSpinner { get; private set; }

		public PartItemData Data
		{
			get => _data; private set { _data = value; }
		}

		public VisualElement RootElement { get; }

		private readonly IWebCache<Texture2D> _webCache;
		private readonly IThumbnailGenerator _thumbnailGenerator;

		/// <summary>
		/// Width and height, in that order, passed to the thumbnail generator for every thumbnail
		/// this item requests.
		/// </summary>
		private readonly Vector2Int _thumbnailSize = new Vector2Int(80, 60);

		public event System.Action Selected;

		public PartItemViewComponent(VisualElement rootElement, PartItemData data, IURLOpener urlOpener,
		                             IWebCache<Texture2D> webCache, IThumbnailGenerator thumbnailGenerator,
		                             ITooltipService tooltipService)
		{
			RootElement = rootElement;
			// Runs first because InitializeManipulators and UpdateUI use PartID, Description and
			// the other referenced elements.
			VisualElementUtility.GetVisualElementReferences(this, RootElement);
			_urlOpener = urlOpener;
			_webCache = webCache;
			_thumbnailGenerator = thumbnailGenerator;
			_tooltipService = tooltipService;

			// Must come before UpdateUI, which writes TooltipText on these manipulators and sets
			// the cursor manipulator's target.
			InitializeManipulators();
			Data = data;

			RootElement.RegisterCallback<ClickEvent>(OnSelected);

			UpdateUI();

			// A visible spinner doubles as the "no thumbnail yet" marker that InitializeImage
			// checks before doing any work.
			Image.style.display = DisplayStyle.None;
			LoadingSpinner.style.display = DisplayStyle.Flex;
		}

		public async UniTaskVoid InitializeImage(CancellationToken cancellationToken)
		{
			// Skips the call if a generation is already in flight or if SetImage has already
			// hidden the spinner, so repeated calls for the same item request the thumbnail at
			// most once at a time.
			if (_thumbnailIsGenerating || LoadingSpinner.style.display.value.Equals(DisplayStyle.None))
			{
				return;
			}

			_thumbnailIsGenerating = true;
			Texture2D thumbnail;
			try
			{
				thumbnail = await _thumbnailGenerator.GetOrGenerateThumbnail(_data.LDrawFileName,
				                                                             _data.LDrawColorCodeForPreview,
				                                                             cancellationToken, _thumbnailSize.x,
				                                                             _thumbnailSize.y);
			}
			finally
			{
				// Clears the flag even when generation throws, so a failed or cancelled attempt
				// does not block a later retry.
				_thumbnailIsGenerating = false;
			}
			// A cancelled request never reaches SetImage, so the spinner stays visible and a later
			// InitializeImage call can try again.
			if (cancellationToken.IsCancellationRequested)
			{
				throw new TaskCanceledException();
			}

			SetImage(thumbnail);
		}

		private void SetImage(Texture2D image)
		{
			Image.style.backgroundImage = new StyleBackground(image);
			Image.style.display = DisplayStyle.Flex;
			LoadingSpinner.style.display = DisplayStyle.None;
		}

		private void OnClickedID(ClickEvent evt)
		{
			// Stops the click before it reaches RootElement, so following the link does not also
			// raise Selected.
			evt.StopImmediatePropagation();

			_urlOpener.OpenURL(_data.CatalogURL);
		}

		private void UpdateUI()
		{
			Description.text = _data.Description;
			_descriptionTooltipManipulator.TooltipText = _data.Description;

			UpdatePartID();
		}

		private void UpdatePartID()
		{
			string idText;
			if (_data.IsCustomPart)
			{
				// Drops the last four characters of the file name, for example "abc.dat" becomes
				// "abc", so the name must be at least four characters long.
				idText = _data.LDrawFileName[..^4];
			}
			else
			{
				idText = _data.ID;
			}


			// The tooltip always gets the plain ID text, even when the label itself is wrapped in
			// link markup below.
			_idTooltipManipulator.TooltipText = idText;

			// Only a non-empty catalog URL turns the ID into a link with a link cursor and a click
			// handler; otherwise both are removed and plain text is shown.
			if (!string.IsNullOrEmpty(_data.CatalogURL))
			{
				_cursorLinkManipulator.target = PartID;
				PartID.RegisterCallback<ClickEvent>(OnClickedID);
				PartID.text = VisualElementUtility.FormatLabelLinkOpeningTag(_data.CatalogURL) + idText + "</u></color></link>";
			}
			else
			{
				_cursorLinkManipulator.target = null;
				PartID.UnregisterCallback<ClickEvent>(OnClickedID);
				PartID.text = idText;
			}
		}

		private void InitializeManipulators()
		{
			_idTooltipManipulator = new(_tooltipService);
			PartID.AddManipulator(_idTooltipManipulator);

			_descriptionTooltipManipulator = new(_tooltipService);
			Description.AddManipulator(_descriptionTooltipManipulator);

			_cursorLinkManipulator = new(MouseCursorManager.MouseState.Link);
		}

		private void OnSelected(ClickEvent evt)
		{
			Selected?.Invoke();
		}

		public class Factory : PlaceholderFactory<PartItemData, PartItemViewComponent>
		{ }
	}
}
