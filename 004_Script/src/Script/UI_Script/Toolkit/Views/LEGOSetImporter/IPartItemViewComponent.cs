/*
 * Part item view that exposes its PartItemData and a Selected event.
 */
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public interface IPartItemViewComponent : IToolkitViewComponent
    {
        PartItemData Data { get; }

        event System.Action Selected;
    }
}
