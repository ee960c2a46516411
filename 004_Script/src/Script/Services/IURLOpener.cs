/*
 * Puts opening a URL string behind a single method.
 */
namespace Script.Services
{
    public interface IURLOpener
    {
        void OpenURL(string url);
    }
}
