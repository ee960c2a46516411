/*
 * Contract for the popup shown after a set import: an instruction image list, a loading flag and a
 * Zenject factory.
 */
using Zenject;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter;

public interface ILEGOSetImportSuccessView : IView
{
    IListViewComponent<ImageSlideData, IImageSlideViewComponent> InstructionLinkList { get; }
    bool IsLoading { get; set; }
    
    public class Factory : PlaceholderFactory<ILEGOSetImportSuccessView>
    { }
}
