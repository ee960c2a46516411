/*
 * Contract for the part-replacement popup: a list of replacement rows, events for the replace and
 * cancel actions, sticker and undetermined-part notes, and an observable loading flag. Instances
 * come from the nested Zenject factory.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter;

public interface ILEGOSetPartReplaceView : IView
{
    IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements { get; }
    event Action ReplacePartsButtonPressed;
    event Action Cancelled;
    void HandleStickers(IReadOnlyList<string> stickerPartIDs);
    void DisplayUndeterminedTypePartsNote();
    IObservableValue<bool> IsLoading { get; set; }
    
    public class Factory : PlaceholderFactory<ILEGOSetPartReplaceView>
    { }
}
