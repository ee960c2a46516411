/*
 * Builds web-style content under ParentElement by appending children in call order: parsed HTML
 * turned into one formatted element, images, and links. Each image element is stored with the
 * aspect-ratio manipulator created for it, so UpdateImage can later swap the texture and keep the
 * proportions.
 */
using System.Collections.Generic;
using HtmlAgilityPack;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// View component that will format HTML/images into Visual Elements.
    /// </summary>
    public class WebContentViewComponent : IWebContentViewComponent
    {
        public UnityEngine.UIElements.VisualElement ParentElement { get; }

        private readonly Dictionary<VisualElement, MaintainAspectRatioManipulator> _imageManipulators = new Dictionary<VisualElement, MaintainAspectRatioManipulator>();
        
        public WebContentViewComponent(VisualElement parentElement)
        {
            ParentElement = parentElement;
        }
        
        public void Clear()
        {
            ParentElement.Clear();
        }

        public void AddHTML(string html)
        {
            HtmlDocument htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);

            var element =
                HTMLToVisualElementFormatter.FormatDocument(htmlDocument.DocumentNode);
            ParentElement.Add(element);
        }

        public void AddImage(Texture2D image)
        {
            UnityEngine.UIElements.VisualElement image1 =
                HTMLToVisualElementFormatter.FormatImage(image, out MaintainAspectRatioManipulator manipulator);
            _imageManipulators[image1] = manipulator;
            ParentElement.Add(image1);
        }

        public void UpdateImage(int index, Texture2D image)
        {
            // The index counts every child of ParentElement, HTML and link elements included. The
            // child found there must have come from AddImage, or the dictionary lookup throws
            // KeyNotFoundException.
            VisualElement imageElement = ParentElement[index];
            HTMLToVisualElementFormatter.UpdateImageElement(imageElement, image);
            MaintainAspectRatioManipulator manipulator = _imageManipulators[imageElement];
            // Unity's bool conversion treats a null or destroyed texture as false, which gives a
            // ratio of 1 and a disabled manipulator; an 800x600 texture gives 1.333.
            manipulator.AspectRatio = image ? (float)image.width / image.height : 1f;
            manipulator.Enabled = image != null;
            manipulator.Update();
        }

        public void AddLink(string link, string? linkText = null)
        {
            VisualElement element = HTMLToVisualElementFormatter.FormatLink(link, linkText);
            ParentElement.Add(element);
        }
    }
}
