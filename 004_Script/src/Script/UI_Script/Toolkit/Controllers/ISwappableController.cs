/*
 * Controller whose generic view component can be read and replaced.
 */
namespace Script.UI_Script.Toolkit.Controllers
{
    public interface ISwappableController<TViewComponent>
    {
        TViewComponent ViewComponent { get; set; }
    }
}
