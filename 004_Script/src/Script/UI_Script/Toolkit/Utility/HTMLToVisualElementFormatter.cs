/*
 * Converts a parsed HtmlAgilityPack document into a UI Toolkit element tree. Each top-level node
 * becomes a block: br becomes an empty styled element, and ul and ol become containers whose
 * children are converted the same way. Every other known block becomes one Label, whose rich text
 * is built by walking its inline children recursively into a StringBuilder. Links are written as
 * rich-text link tags, and these Labels get manipulators for the link cursor and for clicks.
 * FormatLink and FormatImage build standalone blocks, and UpdateImageElement fills in an image
 * block once its texture is known.
 */
using System.Collections.Generic;
using System.Text;
using Script.UI_Script.Toolkit.Controls;
using HtmlAgilityPack;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Utility
{
    public static class HTMLToVisualElementFormatter
    {
        #region Constants

        /// <summary>
        /// Maps tag names to USS classes and also serves as the set of tags accepted at block
        /// level; any other name, including a non-blank text node at the top level, is logged and
        /// dropped.
        /// </summary>
        public static readonly Dictionary<string, string> BlockElementStyles = new()
        {
            { k_NameP, "web-content__p" },
            { "pre", "web-content__p" },
            { "h1", "web-content__h1" },
            { "h2", "web-content__h2" },
            { "h3", "web-content__h3" },
            { "h4", "web-content__h4" },
            { "h5", "web-content__h5" },
            { "h6", "web-content__h6" },
            { k_NameUL, "web-content__ul" },
            { k_NameOL, "web-content__ol" },
            { "li", "web-content__li" },
            { "blockquote", "web-content__blockquote" },
            { k_NameBR, "web-content__br" },
        };

        /// <summary>
        /// Maps inline tag names to rich-text opening tags; the closing tag is made by inserting a
        /// slash, so "&lt;b&gt;" closes with "&lt;/b&gt;".
        /// </summary>
        public static readonly Dictionary<string, string> InlineElementTags = new()
        {
            { "strong", "<b>" },
            { "em", "<i>" },
            { "u", "<u>" },
            { "s", "<s>" },
            { "sub", "<sub>" },
            { "sup", "<sup>" },
        };

        private const string k_NameBR = "br";
        private const string k_NameUL = "ul";
        private const string k_NameOL = "ol";
        private const string k_NameText = "#text";
        private const string k_NameP = "p";
        private const string k_NameA = "a";
        private const string k_NameSpan = "span";
        private const string k_NameHref = "href";

        public const string ContentClass = "web-content";
        public const string ImageClass = "web-content__image";
        public const string LoadingSpinnerClass = "loading-spinner";

        #endregion // Constants

        #region Main FormatDocument

        public static VisualElement FormatDocument(HtmlNode documentNode)
        {
            var container = new VisualElement();
            container.AddToClassList(ContentClass);

            foreach (var node in documentNode.ChildNodes)
            {
                var element = FormatBlockElement(node);
                if (element != null)
                    container.Add(element);
            }

            return container;
        }

        static VisualElement FormatBlockElement(HtmlNode elementNode)
        {
            // Whitespace-only text between block tags is skipped without being reported.
            if (elementNode.Name == k_NameText && string.IsNullOrWhiteSpace(elementNode.InnerText))
                return null;

            if (!BlockElementStyles.TryGetValue(elementNode.Name, out var className))
            {
                Debug.LogError($"Found unexpected block element: {elementNode.Name}");
                return null;
            }

            if (elementNode.Name == k_NameBR)
            {
                var div = new VisualElement();
                div.AddToClassList(className);
                return div;
            }

            // List items pass through this same method, so each li becomes its own Label; a list
            // nested inside an li is reached by the inline walker instead, which logs it and
            // flattens its text.
            if (elementNode.Name == k_NameUL || elementNode.Name == k_NameOL)
            {
                var list = new VisualElement();
                list.AddToClassList(className);
                foreach (var child in elementNode.ChildNodes)
                {
                    var childEl = FormatBlockElement(child);
                    if (childEl != null)
                        list.Add(childEl);
                }

                return list;
            }
            else
            {
                var stringBuilder = new StringBuilder();
                FormatChildTextElements(elementNode, stringBuilder);
                var output = new Label(stringBuilder.ToString());
                output.AddToClassList(className);
                // Every text block gets the link cursor and click handling, whether or not its
                // text contains a link.
                output.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
                output.AddManipulator(new LinkClickManipulator());
                return output;
            }
        }

        static void FormatChildTextElements(HtmlNode elementNode, StringBuilder stringBuilder)
        {
            for (var i = 0; i < elementNode.ChildNodes.Count; i++)
            {
                var child = elementNode.ChildNodes[i];
                // Only the final child is flagged, so a br in the final position adds no line
                // break.
                FormatTextElement(child, stringBuilder, i == elementNode.ChildNodes.Count - 1);
            }
        }

        static void FormatTextElement(HtmlNode textNode, StringBuilder stringBuilder, bool isLastChild)
        {
            if (textNode.Name == k_NameText)
            {
                stringBuilder.Append(textNode.InnerText);
            }
            else if (textNode.Name == k_NameBR)
            {
                // Very weird, the last child in the LabelElement will linebreak overflow the inline styling
                if (!isLastChild)
                    stringBuilder.AppendLine();
            }
            else if (textNode.Name == k_NameA)
            {
                // An anchor without an href attribute gets an empty link.
                var link = textNode.GetAttributeValue(k_NameHref, string.Empty);
                // Example: <a href="x">hi</a> becomes
                // <link="x"><color=#42C0FB><u>hi</u></color></link>, with any nested inline tags
                // formatted inside it.
                stringBuilder.Append(VisualElementUtility.FormatLabelLinkOpeningTag(link));
                FormatChildTextElements(textNode, stringBuilder);
                stringBuilder.Append(VisualElementUtility.LinkClosingTag);
            }
            else if (InlineElementTags.TryGetValue(textNode.Name, out var formatTag))
            {
                stringBuilder.Append(formatTag);
                FormatChildTextElements(textNode, stringBuilder);
                stringBuilder.Append(formatTag.Replace("<", "</"));
            }
            else if (textNode.Name == k_NameSpan)
            {
                // A span adds no tag of its own; only its children's text and formatting are kept.
                FormatChildTextElements(textNode, stringBuilder);
            }
            else
            {
                Debug.LogError($"Found unexpected inline element: {textNode.Name}");
                // Unknown inline tags are logged, but their contents are still kept, with no
                // formatting of their own.
                FormatChildTextElements(textNode, stringBuilder);
            }
        }

        #endregion // Main FormatDocument

        public static VisualElement FormatLink(string link, string linkText = null)
        {
            // When no text is given, the URL itself is shown as the link text.
            if (string.IsNullOrEmpty(linkText))
                linkText = link;

            var container = new VisualElement();
            container.AddToClassList(ContentClass);
            var output = new Label($"{VisualElementUtility.FormatLabelLinkOpeningTag(link)}{linkText}{VisualElementUtility.LinkClosingTag}");
            output.AddToClassList(BlockElementStyles[k_NameP]);
            output.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            output.AddManipulator(new LinkClickManipulator());
            container.Add(output);
            return container;
        }

        public static VisualElement FormatImage(Texture2D image, out MaintainAspectRatioManipulator manipulator)
        {
            var container = new VisualElement();
            container.AddToClassList(ContentClass);
            var imageElement = new VisualElement();
            imageElement.AddToClassList(ImageClass);
            container.Add(imageElement);

            // The ratio is width over height, so 800×400 gives 2. With no texture yet the ratio is
            // 1 and the manipulator starts disabled; it is returned through the out parameter so
            // the caller can reach it later.
            var aspectRatio = image ? (float)image.width / image.height : 1;
            manipulator = new MaintainAspectRatioManipulator(aspectRatio);
            manipulator.Enabled = image != null;
            imageElement.AddManipulator(manipulator);

            var loadingSpinner = new LoadingSpinner();
            loadingSpinner.AddToClassList(LoadingSpinnerClass);
            // The spinner sits inside the image element and is shown only while no texture is set,
            // which in turn starts or stops its animation.
            imageElement.Add(loadingSpinner);

            UpdateImageElement(container, image);
            manipulator.Update();

            return container;
        }

        public static void UpdateImageElement(VisualElement imageElementParent, Texture2D image)
        {
            // Takes the container's first child, so it expects the container built by FormatImage,
            // whose only child is the image element.
            var imageElement = imageElementParent[0];
            imageElement.style.backgroundImage = new StyleBackground(image);
            // A texture fixes the width to its pixel width; without one, the inline width is
            // cleared so the stylesheet decides it.
            imageElement.style.width = image == null ? new StyleLength(StyleKeyword.Null) : new StyleLength(image.width);
            imageElement.Q<LoadingSpinner>().style.display = new StyleEnum<DisplayStyle>(image == null ? DisplayStyle.Flex : DisplayStyle.None);
        }
    }
}
