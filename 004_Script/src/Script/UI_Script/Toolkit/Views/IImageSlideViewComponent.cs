/*
 * Joins the ImageSlideData data view with the slide view contract.
 */
namespace Script.UI_Script.Toolkit.Views
{
    public interface IImageSlideViewComponent : IDataViewComponent<ImageSlideData>, ISlideViewComponent
    {
    }
}
