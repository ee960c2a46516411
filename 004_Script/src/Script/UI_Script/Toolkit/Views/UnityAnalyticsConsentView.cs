/*
 * Presents a popup for analytics consent and reports the user's choice through Submitted, then
 * closes. On a first launch (HasPreviouslyConfirmed false) it shows accept and decline buttons. On
 * a revisit it shows a tracking toggle, a confirm button and, when the user opts out and data was
 * tracked before, an option to delete that data. The named elements are looked up and wired in
 * SetupUI, which runs from the constructor and again after each view reload. Each change to the
 * data or the toggle re-renders the UI through UpdateUI.
 */
#nullable enable
using System;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class UnityAnalyticsConsentView : PopupView, IUnityAnalyticsConsentView
    {
        private const string k_EnableTrackingToggleName = "EnableTrackingToggle";
        private const string k_DeletePreviousDataToggleName = "DeletePreviousDataToggle";
        private const string k_DeletePreviousDataElementName = "DeletePreviousDataElement";
        private const string k_ConfirmButtonName = "ConfirmButton";
        private const string k_AcceptButtonName = "AcceptButton";
        private const string k_DeclineButtonName = "DeclineButton";
        private const string k_FirstLaunchContentName = "FirstLaunchContent";
        private const string k_RevisitContentName = "RevisitContent";
        private const string k_MainLabelName = "MainLabel"; 
        private const string k_InstructionLabelName = "InstructionLabel";
        
        public const string CopyTextInstructionFirstLaunch = "Please accept or decline the collection of this data across the Studio app.";
        public const string CopyTextInstructionNotFirstLaunch = "Please enable or disable the data collection toggle below and click the “Confirm my choice” button to consent or opt-out of the collection of this data across the Studio app.";

        public Toggle EnableTrackingToggle { get; private set; } = null!;
        public Toggle DeletePreviousDataToggle { get; private set; } = null!;
        public VisualElement DeletePreviousDataElement { get; private set; } = null!;
        public Button ConfirmButton { get; private set; } = null!;
        public Button AcceptButton { get; private set; } = null!;
        public Button DeclineButton { get; private set; } = null!;
        public VisualElement FirstLaunchContent { get; private set;  } = null!;
        public VisualElement RevisitContent { get; private set;  } = null!;
        public Label MainLabel { get; private set;  } = null!;
        public Label InstructionLabel { get; private set;  } = null!;

        private IUnityAnalyticsConsentView.InitializationData _data;

        public IUnityAnalyticsConsentView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        public event Action<IUnityAnalyticsConsentView.Result>? Submitted;

        public UnityAnalyticsConsentView(IViewRoot viewRoot, IShadowRoot shadowRoot) : base(viewRoot, shadowRoot)
        {
            SetupUI();
        }

        /// <summary>
        /// After a reload, the old element references point at the replaced tree, so the elements
        /// are queried and wired again.
        /// </summary>
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        private void SetupUI()
        {
            EnableTrackingToggle = VisualElement.Q<Toggle>(k_EnableTrackingToggleName);
            DeletePreviousDataToggle = VisualElement.Q<Toggle>(k_DeletePreviousDataToggleName);
            DeletePreviousDataElement = VisualElement.Q<VisualElement>(k_DeletePreviousDataElementName);
            ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
            AcceptButton = VisualElement.Q<Button>(k_AcceptButtonName);
            DeclineButton = VisualElement.Q<Button>(k_DeclineButtonName);
            FirstLaunchContent = VisualElement.Q<VisualElement>(k_FirstLaunchContentName);
            RevisitContent = VisualElement.Q<VisualElement>(k_RevisitContentName);
            MainLabel = VisualElement.Q<Label>(k_MainLabelName);
            InstructionLabel = VisualElement.Q<Label>(k_InstructionLabelName);
            
            ConfirmButton.clicked += HandleConfirmButtonClicked;
            AcceptButton.clicked += HandleAcceptButtonClicked;
            DeclineButton.clicked += HandleDeclineButtonClicked;
            EnableTrackingToggle.RegisterCallback<ChangeEvent<bool>>(HandleEnableTrackingToggleValueChanged);
            
            MainLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            MainLabel.AddManipulator(new LinkClickManipulator());

            UpdateUI();
        }

        private void UpdateUI()
        {
            // Every call resets the delete-data toggle to false, so flipping the tracking toggle
            // also clears any earlier delete choice.
            EnableTrackingToggle.value = _data.IsOptedIn;
            DeletePreviousDataToggle.value = false;
            
            // Exactly one of the two content blocks is shown, and the instruction text is chosen
            // by the same flag.
            FirstLaunchContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.None : DisplayStyle.Flex;
            RevisitContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.Flex : DisplayStyle.None;
            
            InstructionLabel.text = _data.HasPreviouslyConfirmed ? CopyTextInstructionNotFirstLaunch : CopyTextInstructionFirstLaunch;
            
            // In first-launch mode the delete-data element's display is not written here; it keeps
            // whatever display it had.
            if (_data.HasPreviouslyConfirmed)
            {
                DeletePreviousDataElement.style.display = _data.HasPreviouslyTrackedData && !_data.IsOptedIn 
                    ? DisplayStyle.Flex 
                    : DisplayStyle.None;
            }
        }
        
        private void HandleConfirmButtonClicked()
        {
            // Data is only deleted when the user opts out and ticks the delete toggle: IsOptedIn
            // false with the toggle on gives DeleteData true, while IsOptedIn true always gives
            // false.
            Submit(isOptedIn: _data.IsOptedIn, deleteData: !_data.IsOptedIn && DeletePreviousDataToggle.value);
        }

        private void HandleAcceptButtonClicked()
        {
            Submit(isOptedIn: true, deleteData: false);
        }

        private void HandleDeclineButtonClicked()
        {
            Submit(isOptedIn: false, deleteData: false);
        }
        
        private void Submit(bool isOptedIn, bool deleteData)
        {
            Submitted?.Invoke(new IUnityAnalyticsConsentView.Result
            {
                IsOptedIn = isOptedIn,
                DeleteData = deleteData,
            });
            
            // Listeners receive the result before the popup closes.
            Close();
        }
        
        private void HandleEnableTrackingToggleValueChanged(ChangeEvent<bool> evt)
        {
            // The toggle's value already equals newValue, so UpdateUI writing it back raises no
            // further change event; the main effect is the refreshed delete-data visibility.
            _data.IsOptedIn = evt.newValue;
            UpdateUI();
        }
    }
}
