/*
 * Defines a controller that exposes the chosen replacement part as an observable, possibly null
 * value, with a Zenject factory that creates it from a replacement item view component.
 */
using Script.UI_Script.Toolkit.Controllers.LEGOSetImporter;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public interface IReplacementItemController
    {
        IObservableValue<PartItemData?> SelectedReplacement { get; }
        
        public class Factory : PlaceholderFactory<IReplacementItemViewComponent, IReplacementItemController>
        {
        }
    }
}
