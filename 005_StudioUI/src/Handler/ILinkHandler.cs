/*
 * Contract for opening a link string, such as the link IDs LinkClickManipulator passes.
 */
namespace Studio.UI.Handler
{
    public interface ILinkHandler
    {
        void OpenLink(string link);
    }
}
