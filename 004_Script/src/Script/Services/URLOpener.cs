/*
 * Forwards both URL and link requests to Unity's Application.OpenURL, adding no checks.
 */
using Studio.UI.Handler;
using UnityEngine;

namespace Script.Services
{
    public class URLOpener : IURLOpener, ILinkHandler
    {
        public void OpenURL(string url)
        {
            Application.OpenURL(url);
        }

        public void OpenLink(string link) => OpenURL(link);
    }
}
