/*
 * Declares one parameterless call, OpenPartDesigner, that returns nothing.
 */
namespace Script.Services
{
    public interface IPartDesignerService
    {
        void OpenPartDesigner();
    }
}
