/*
 * Drives the analytics-consent popup. It looks up its controls by name and shows first-launch or
 * revisit content from the supplied initialization data. It raises Submitted with the chosen
 * consent and delete choice, then closes. Accept and Decline submit fixed answers, while Confirm
 * submits the current toggle state. The tracking toggle writes back into the held data and
 * redraws, so Confirm reads what the user last set.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using Script.UI_Script.Toolkit.Views;
using UnityEngine.UIElements.Experimental;

namespace Script.UI_Script.Toolkit.ViewControllers
{
    public class UnityAnalyticsConsentView : PopupView, IUnityAnalyticsConsentView
    {
        const string k_EnableTrackingToggleName = "EnableTrackingToggle";
        const string k_DeletePreviousDataToggleName = "DeletePreviousDataToggle";
        const string k_DeletePreviousDataElementName = "DeletePreviousDataElement";
        const string k_ConfirmButtonName = "ConfirmButton";
        const string k_AcceptButtonName = "AcceptButton";
        const string k_DeclineButtonName = "DeclineButton";
        const string k_FirstLaunchContentName = "FirstLaunchContent";
        const string k_RevisitContentName = "RevisitContent";
        const string k_InstructionLabelName = "InstructionLabel";

        public const string CopyTextInstructionFirstLaunch = "Please accept or decline the collection of this data across the Studio app.";
        public const string CopyTextInstructionNotFirstLaunch = "Please enable or disable the data collection toggle below and click the “Confirm my choice” button to consent or opt-out of the collection of this data across the Studio app.";

        public event Action<IUnityAnalyticsConsentView.Result> Submitted;

        IUnityAnalyticsConsentView.InitializationData _data;
        public Toggle EnableTrackingToggle { get; }
        public Toggle DeletePreviousDataToggle { get; }
        public VisualElement DeletePreviousDataElement { get; }
        public Button ConfirmButton { get; }
        public Button AcceptButton { get; }
        public Button DeclineButton { get; }
        public VisualElement FirstLaunchContent { get; }
        public VisualElement RevisitContent { get; }
        public Label InstructionLabel { get; }

        /// <summary>
        /// Assigning data redraws the UI at once, which also clears the delete-previous-data
        /// toggle.
        /// </summary>
        public IUnityAnalyticsConsentView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Every named element must exist in the document's tree, since handlers are attached to
        /// them here. UpdateUI runs once with the field's default data until Data is assigned.
        /// </summary>
        public UnityAnalyticsConsentView(UIDocument document, IShadowRoot shadowRoot) : base(document, shadowRoot)
        {
            EnableTrackingToggle = VisualElement.Q<Toggle>(k_EnableTrackingToggleName);
            DeletePreviousDataToggle = VisualElement.Q<Toggle>(k_DeletePreviousDataToggleName);
            DeletePreviousDataElement = VisualElement.Q<VisualElement>(k_DeletePreviousDataElementName);
            ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
            AcceptButton = VisualElement.Q<Button>(k_AcceptButtonName);
            DeclineButton = VisualElement.Q<Button>(k_DeclineButtonName);
            FirstLaunchContent = VisualElement.Q<VisualElement>(k_FirstLaunchContentName);
            RevisitContent = VisualElement.Q<VisualElement>(k_RevisitContentName);
            InstructionLabel = VisualElement.Q<Label>(k_InstructionLabelName);

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            AcceptButton.clicked += HandleAcceptButtonClicked;
            DeclineButton.clicked += HandleDeclineButtonClicked;
            EnableTrackingToggle.RegisterCallback<ChangeEvent<bool>>(HandleEnableTrackingToggleValueChanged);

            UpdateUI();
        }

        void UpdateUI()
        {
            EnableTrackingToggle.value = _data.IsOptedIn;
            // Reset on every redraw, including each tracking-toggle change, so deletion must be
            // chosen again after flipping tracking.
            DeletePreviousDataToggle.value = false;
            FirstLaunchContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.None : DisplayStyle.Flex;
            RevisitContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.Flex : DisplayStyle.None;
            InstructionLabel.text = _data.HasPreviouslyConfirmed ? CopyTextInstructionNotFirstLaunch : CopyTextInstructionFirstLaunch;

            // The delete option is shown only to returning users who have tracked data and are
            // currently opted out. On first launch its display is left unchanged.
            if (_data.HasPreviouslyConfirmed)
            {
                DeletePreviousDataElement.style.display = _data.HasPreviouslyTrackedData && !_data.IsOptedIn ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        void HandleConfirmButtonClicked()
        {
            // Deletion is requested only when opting out. Opted out with the delete toggle checked
            // gives Submit(false, true), while opted in always gives deleteData false.
            Submit(_data.IsOptedIn, !_data.IsOptedIn && DeletePreviousDataToggle.value);
        }

        void HandleAcceptButtonClicked()
        {
            Submit(true, false);
        }

        void HandleDeclineButtonClicked()
        {
            Submit(false, false);
        }

        void Submit(bool isOptedIn, bool deleteData)
        {
            // Subscribers receive the result before the popup closes.
            Submitted?.Invoke(new IUnityAnalyticsConsentView.Result
            {
                IsOptedIn = isOptedIn,
                DeleteData = deleteData,
            });

            Close();
        }

        void HandleEnableTrackingToggleValueChanged(ChangeEvent<bool> evt)
        {
            // Stores the new toggle value in the held data so that Confirm and the delete-option
            // visibility follow it.
            _data.IsOptedIn = evt.newValue;
            UpdateUI();
        }
    }
}
