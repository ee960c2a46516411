/*
 * Shows replacement parts for a part in two lists, standard and custom, with each option built as
 * a view component by the factory. Picking an option, a skip entry or the no-replacement entry
 * hides the dropdown and raises ReplacementOptionSelected with the chosen data. The
 * empty-custom-list link raises OpenPartDesigner instead. The option lists are built on the first
 * DropDown call and then reused. Item images are requested only for items whose bounds overlap the
 * container's scroll view, checked on scroll and geometry changes, under a cancellation token that
 * is renewed on each DropDown and cancelled on hide.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Controls;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views.Dropdown;
using UnityEngine.UIElements;
using VisualElement = UnityEngine.UIElements.VisualElement;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class ReplacePartsDropdown : CustomDropdownBase, IReplacePartsDropdown
    {
        private readonly PartItemViewComponent.Factory _partItemViewFactory;
        /// <summary>
        /// Holds both standard and custom suggestions; the two build methods split them by
        /// IsCustomPart.
        /// </summary>
        private readonly PartItemData[] _suggestedReplacements;
        private readonly PartItemData[] _customParts;
        /// <summary>
        /// Replaced on every DropDown, and null between a hide and the next DropDown.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IReplacePartsDropdown.InitializationData _initializationData;
        /// <summary>
        /// Each build adds elements and click callbacks, so building twice would duplicate every
        /// option.
        /// </summary>
        private bool _isOptionsMenuBuilt;

        #region VisualElements

        [VisualElementReference]
        public VisualElement StandardPartsList { get; private set; }

        [VisualElementReference]
        public VisualElement CustomPartsList { get; private set; }

        [VisualElementReference]
        public VisualElement SkipReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement NoReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement SkipCustomReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement NoCustomPartsMessage { get; private set; }

        [VisualElementReference]
        public Label CreateCustomPartsLink { get; private set; }

        #endregion

        public event Action OpenPartDesigner;

        public event Action<PartItemData> ReplacementOptionSelected;

        /// <summary>
        /// Keys are item root elements, so the visibility check can test element bounds and reach
        /// the matching component's image load.
        /// </summary>
        public Dictionary<VisualElement, PartItemViewComponent> StandardPartsReplacementItemViewComponents { get; set; } = new Dictionary<VisualElement, PartItemViewComponent>();

        public Dictionary<VisualElement, PartItemViewComponent> CustomPartsReplacementItemViewComponents { get; set; } = new Dictionary<VisualElement, PartItemViewComponent>();

        public ReplacePartsDropdown(VisualElement rootElement, PartItemViewComponent.Factory partItemViewFactory, CustomDropdownContainer.Factory containerFactory, IReplacePartsDropdown.InitializationData initializationData) : base(rootElement, containerFactory)
        {
            // Fills the [VisualElementReference] properties from RootElement; the build methods
            // rely on them being set.
            VisualElementUtility.GetVisualElementReferences(this, RootElement);

            _suggestedReplacements = initializationData.SuggestedReplacements;
            _customParts = initializationData.AllCustomParts;
            _partItemViewFactory = partItemViewFactory;

            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void OnChangedGeometry(GeometryChangedEvent evt)
        {
            // Falls back to CancellationToken.None when the source has been cleared by
            // HandleContainerHide.
            CheckScrollViewItemVisibility(_cancellationTokenSource?.Token ?? CancellationToken.None);
        }

        private void InitializeReplacementOptionsMenu()
        {
            BuildStandardPartsReplacements();

            BuildCustomPartsReplacements();
        }

        // Setup and create UI for standard replacement parts
        private void BuildStandardPartsReplacements()
        {
            // If every suggestion is a custom part, this is still true: the skip entry shows while
            // the standard list stays empty.
            var hasSuggestedReplacements = _suggestedReplacements.Length != 0;

            SkipReplacement.style.display = hasSuggestedReplacements ? DisplayStyle.Flex : DisplayStyle.None;
            SkipReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;
            
            NoReplacement.style.display = hasSuggestedReplacements ? DisplayStyle.None : DisplayStyle.Flex;
            NoReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;

            
            if (hasSuggestedReplacements)
            {
                foreach (var partItemData in _suggestedReplacements)
                {
                    // Custom suggestions are placed in the custom list by
                    // BuildCustomPartsReplacements instead.
                    if (partItemData.IsCustomPart)
                    {
                        continue;
                    }
                    CreateReplacementOptions(StandardPartsList, partItemData, StandardPartsReplacementItemViewComponents);
                }
                
                SkipReplacement.RegisterCallback<ClickEvent>(_ => { OnClickReplacementPart(PartItemData.SkipReplacingPart); });

                return;
            }
            
            // Reached only when there are no suggestions, so choosing this entry reports
            // NoSuggestedReplacementData rather than SkipReplacingPart.
            NoReplacement.RegisterCallback<ClickEvent>(_ => { OnClickReplacementPart(PartItemData.NoSuggestedReplacementData); });
        }
        
        /// <summary>
        /// The scroller value is ignored; each scroll just re-runs the overlap check.
        /// </summary>
        private void ScrollViewChanged(float a)
        {
            CheckScrollViewItemVisibility(_cancellationTokenSource.Token);
        }
        
        private void CheckScrollViewItemVisibility(CancellationToken cancellationToken)
        {
            // A cancelled token means the dropdown was hidden or reopened, so no new image loads
            // start.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            
            var scrollViewWorldBound = Container.ScrollView.worldBound;
            foreach (var (partElement, viewComponent) in StandardPartsReplacementItemViewComponents)
            {
                var partWorldBound = partElement.worldBound;
                // World-space overlap, so a partly visible item also counts. InitializeImage is
                // called again on every check while the item overlaps, and Forget starts it
                // without awaiting.
                if (scrollViewWorldBound.Overlaps(partWorldBound))
                {
                    if (viewComponent != null)
                    {
                        viewComponent.InitializeImage(cancellationToken).Forget();
                    }
                }
            }

            foreach (var (partElement, viewComponent) in CustomPartsReplacementItemViewComponents)
            {
                var partWorldBound = partElement.worldBound;
                if (scrollViewWorldBound.Overlaps(partWorldBound))
                {
                    if (viewComponent != null)
                    {
                        viewComponent.InitializeImage(cancellationToken).Forget();
                    }
                }
            }
        }

        // Setup and create UI for custom parts replacement
        private void BuildCustomPartsReplacements()
        {
            SkipCustomReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;
            
            // Custom suggestions are only listed when at least one custom part exists; with an
            // empty custom list they are dropped and the create-link message shows.
            if (_customParts.Length != 0)
            {
                // LDraw file names of custom suggestions, so the full custom list skips them.
                // Example: suggestion "a", custom parts "a" and "b" give "a" first, then "b", each
                // once.
                var standardCustomPartsMap = new HashSet<string>();

                foreach (var partItemData in _suggestedReplacements)
                {
                    if (!partItemData.IsCustomPart)
                    {
                        continue;
                    }
                    
                    CreateReplacementOptions(CustomPartsList, partItemData, CustomPartsReplacementItemViewComponents);
                    
                    standardCustomPartsMap.Add(partItemData.LDrawFileName);
                }

                foreach (var partItemData in _customParts)
                {
                    if (standardCustomPartsMap.Contains(partItemData.LDrawFileName))
                    {
                        continue;
                    }
                    
                    CreateReplacementOptions(CustomPartsList, partItemData, CustomPartsReplacementItemViewComponents);
                }

                SkipCustomReplacement.style.display = DisplayStyle.Flex;
                NoCustomPartsMessage.style.display = DisplayStyle.None;
                
                SkipCustomReplacement.RegisterCallback<ClickEvent>(_ => { OnClickReplacementPart(PartItemData.SkipReplacingPart); });

                return;
            }

            // With no custom parts, the skip entry is hidden and the message with its create link
            // is shown.
            SkipCustomReplacement.style.display = DisplayStyle.None;
            
            NoCustomPartsMessage.style.display = DisplayStyle.Flex;
            // Gives the link label a link-style mouse cursor.
            var cursorManipulator = new CursorManipulator(MouseCursorManager.MouseState.Link, false);
            CreateCustomPartsLink.AddManipulator(cursorManipulator);
            CreateCustomPartsLink.RegisterCallback<ClickEvent>(OnClickCreateCustomPartsLink);
        }

        // Instantiate and setup VE's for a given replacement part
        private void CreateReplacementOptions(VisualElement rootElement, PartItemData partData, Dictionary<VisualElement, PartItemViewComponent> replacementItemViewComponents)
        {
            var viewComponent = _partItemViewFactory.Create(partData);
            // The lambda captures partData, so each item reports its own data when selected.
            viewComponent.Selected += () => { OnClickReplacementPart(partData); };

            rootElement.contentContainer.Add(viewComponent.RootElement);
            // Dictionary.Add throws if the same root element is added twice.
            replacementItemViewComponents.Add(viewComponent.RootElement, viewComponent);
        }

        private void OnClickReplacementPart(PartItemData replacement)
        {
            // The dropdown is hidden before listeners are told of the choice.
            Hide(false);
            ReplacementOptionSelected?.Invoke(replacement);
        }

        /// <summary>
        /// Hides the dropdown, then asks listeners to open the part designer.
        /// </summary>
        private void OnClickCreateCustomPartsLink(ClickEvent evt)
        {
            Hide(false);
            OpenPartDesigner?.Invoke();
        }

        public override void DropDown(UnityEngine.Rect position)
        {
            // The option lists are built once, before the dropdown is first positioned and shown.
            if (!_isOptionsMenuBuilt)
            {
                InitializeReplacementOptionsMenu();
                _isOptionsMenuBuilt = true;
            }

            // Stops image loads started during the previous showing before the new token source
            // takes over.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            base.DropDown(position);
            // Done after base.DropDown; this and the hooks below use Container.ScrollView.
            Container.ScrollView.Add(RootElement);

            Container.ScrollView.verticalScroller.valueChanged += ScrollViewChanged;
            
            // Geometry changes fire once layout sets bounds, which lets the first visible items
            // load their images without any scrolling.
            Container.ScrollView.RegisterCallback<GeometryChangedEvent>(OnChangedGeometry);
        }
        
        protected override void HandleContainerHide(bool giveFocusBack)
        {
            // Cancels in-flight image loads; clearing the field lets later geometry checks fall
            // back to CancellationToken.None.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            
            base.HandleContainerHide(giveFocusBack);
        }
    }
}
