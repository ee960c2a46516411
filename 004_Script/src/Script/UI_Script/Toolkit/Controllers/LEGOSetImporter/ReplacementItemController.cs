/*
 * Mirrors one replacement row's selection. At Initialize it copies the view's preselected part
 * into SelectedReplacement without raising ValueChanged, then forwards every later view change as
 * a notifying update. Listeners on SelectedReplacement therefore see only changes made after
 * setup, not the initial choice.
 */
using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Script.Preference;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using System;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class ReplacementItemController : IReplacementItemController, IInitializable, IDisposable
    {
        public IObservableValue<PartItemData?> SelectedReplacement { get; } = new ObservableValue<PartItemData?>();

        private IReplacementItemViewComponent _viewComponent;

        public ReplacementItemController(IReplacementItemViewComponent replacementItemViewComponent)
        {
            _viewComponent = replacementItemViewComponent;
        }

        [Inject]
        public void Initialize()
        {
            _viewComponent.SelectedReplacement.ValueChanged += HandleSelectedReplacementPart;
            // Initialize must run after the view's Data is set, because the seed value is read
            // from Data.ReplacementPart.
            SelectedReplacement.SetValueWithoutNotify(_viewComponent.Data.ReplacementPart);
        }

        /// <summary>
        /// The old value is ignored. Both a part and null, which means the part is skipped, are
        /// forwarded and notify listeners.
        /// </summary>
        private void HandleSelectedReplacementPart(PartItemData? oldReplacePart, PartItemData? newReplacePart)
        {
            SelectedReplacement.Value = newReplacePart;
        }

        public void Dispose()
        {
            // Only the view reference is dropped here, and the ValueChanged subscription made in
            // Initialize stays on the view.
            _viewComponent = null;
        }
    }
}
