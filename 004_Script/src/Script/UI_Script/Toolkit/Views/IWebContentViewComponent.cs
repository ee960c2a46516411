/*
 * Builds web-style content from HTML, images and links; an image already added can be replaced by
 * its index.
 */
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IWebContentViewComponent
    {
        void Clear();
        void AddHTML(string html);
        void AddImage(Texture2D image);
        void UpdateImage(int index, Texture2D image);
        void AddLink(string link, string linkText = null);
    }
}
