/*
 * Popup that lists missing set parts, each with a chooser for its replacement. While loading, it
 * shows a spinner and keeps the replace button disabled, and one handler on the observable loading
 * flag drives both. The replace and cancel buttons are passed on as events for a caller. Two
 * optional notes start hidden and appear only when their method is called: one lists missing
 * stickers as clickable catalog links, the other explains undetermined parts with a help link.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class LEGOSetPartReplaceView : PopupView, ILEGOSetPartReplaceView
    {
        [VisualElementReference] public LoadingSpinner LoadingSpinner { get; private set; } = null!;
        [VisualElementReference] public Button ReplaceButton { get; private set; } = null!;
        [VisualElementReference] public Button CancelButton { get; private set; } = null!;
        [VisualElementReference] public VisualElement ReplacePartsList { get; private set; } = null!;
        [VisualElementReference] public Label UndeterminedTypePartsNote { get; private set; } = null!;
        [VisualElementReference] public Label MissingStickersNotes { get; private set; } = null!;
        [VisualElementReference] public ScrollView MissingPartsScrollView { get; private set; } = null!;
        private readonly ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent> _replacementItems;
        /// <summary>
        /// Format template whose {0} placeholder receives a sticker part ID to build that item's
        /// catalog link.
        /// </summary>
        private readonly string _priviNexURLToItem = "https://www.privinex.com/v2/catalog/catalogitem.page?P={0}";
        private static readonly string s_HelpArticleURLForUndeterminedTypeParts = "https://www.privinex.com/help.asp?helpID=940";
        /// <summary>
        /// Rich-text copy with link tags from VisualElementUtility, so the label needs rich text
        /// and the link manipulators before the phrase becomes clickable.
        /// </summary>
        private readonly string _undeterminedPartsCopy = $"• {VisualElementUtility.FormatLabelLinkOpeningTag(s_HelpArticleURLForUndeterminedTypeParts)}Undetermined parts{VisualElementUtility.LinkClosingTag} " +
                                                         $"are automatically replaced by the system with recent molds";
        
        public VisualElement RootElement { get; }
        public LEGOSetPartReplaceView(IViewRoot viewRoot, IShadowRoot shadowRoot, ReplacementItemViewComponent.Factory replacePartViewComponentFactory, IScrollSettings scrollSettings)
            : base(viewRoot, shadowRoot)
        {
            RootElement = VisualElement;
            // Fills the marked element properties from the root; every later step in this
            // constructor uses them, so it must come first.
            VisualElementUtility.GetVisualElementReferences(this, RootElement);
            ReplaceButton.clicked += OnClickReplace;
            // Stays disabled until the loading flag turns false, which matches the initial true
            // value set below.
            ReplaceButton.SetEnabled(false);
            CancelButton.clicked += OnClickClose;
            UndeterminedTypePartsNote.style.display = DisplayStyle.None;
            MissingStickersNotes.style.display = DisplayStyle.None;
            _replacementItems = new ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent>(ReplacePartsList, replacePartViewComponentFactory);
            // The change handler is subscribed only after the value is created, so the first
            // loading state is applied by hand on the next line.
            IsLoading = new ObservableValue<bool>(true);
            LoadingSpinner.style.display = DisplayStyle.Flex;
            IsLoading.ValueChanged += HandleLoadingStatus;
            MissingPartsScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
        }
        
        public IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements => _replacementItems;
        public IObservableValue<bool> IsLoading { get; set; }
        public event Action? ReplacePartsButtonPressed;
        public event Action? Cancelled;

        /// <summary>
        /// Shows the sticker note and appends the links to the label's current text, so each call
        /// adds to whatever the label already holds.
        /// </summary>
        public void HandleStickers(IReadOnlyList<string> stickerPartIDs)
        {
            MissingStickersNotes.style.display = DisplayStyle.Flex;
            AppendClickableStickerLinks(stickerPartIDs, MissingStickersNotes);
        }

        public void DisplayUndeterminedTypePartsNote()
        {
            UndeterminedTypePartsNote.style.display = DisplayStyle.Flex;
            UndeterminedTypePartsNote.enableRichText = true;
            UndeterminedTypePartsNote.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            UndeterminedTypePartsNote.AddManipulator(new LinkClickManipulator());
            UndeterminedTypePartsNote.text = _undeterminedPartsCopy;
        }

        /// <summary>
        /// The spinner and the replace button always change together: loading shows the spinner and
        /// disables the button, and finishing hides it and enables the button.
        /// </summary>
        private void HandleLoadingStatus(bool oldValue, bool isLoading)
        {
            LoadingSpinner.style.display = isLoading ? DisplayStyle.Flex : DisplayStyle.None;
            ReplaceButton.SetEnabled(!isLoading);
        }
        
        /// <summary>
        /// Joins links as plain English: one ID gives "A", two give "A and B", three give "A, B and
        /// C". " and " goes before the last link, ", " before the others and nothing after the
        /// last.
        /// </summary>
        private void AppendClickableStickerLinks(IReadOnlyList<string> stickerPartIDs, Label missingStickersLabel)
        {
            StringBuilder missingStickerText = new StringBuilder();
            int numberOfStickers = stickerPartIDs.Count;
            string missingStickersMessage = missingStickersLabel.text;
            missingStickerText.Append(missingStickersMessage);
            
            for (int index = 0; index < numberOfStickers; index++)
            {
                string urlToMissingSticker = string.Format(_priviNexURLToItem, stickerPartIDs[index]);
                missingStickerText.Append($"{VisualElementUtility.FormatLabelLinkOpeningTag(urlToMissingSticker)}{stickerPartIDs[index]}{VisualElementUtility.LinkClosingTag}");
                if (numberOfStickers >= 2 && index != numberOfStickers - 1)
                {
                    string linkDelimiter = index == numberOfStickers - 2 ? " and " : ", ";
                    missingStickerText.Append(linkDelimiter);
                }
            }
            
            missingStickersLabel.enableRichText = true;
            // The cursor and click manipulators make the rich-text link tags respond to the mouse.
            missingStickersLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            missingStickersLabel.AddManipulator(new LinkClickManipulator());
            missingStickersLabel.text = missingStickerText.ToString();
        }
        
        protected override void OnClickClose()
        {
            // Listeners hear Cancelled before the base close logic runs.
            Cancelled?.Invoke();
            base.OnClickClose();
        }

        private void OnClickReplace()
        {
            ReplacePartsButtonPressed?.Invoke();
        }
    }
}
