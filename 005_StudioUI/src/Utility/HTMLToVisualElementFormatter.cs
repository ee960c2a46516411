/*
 * Converts an HtmlAgilityPack node tree into UI Toolkit elements. FormatDocument passes each
 * top-level node to FormatBlockElement, which turns block tags into styled containers or Labels.
 * The inline content of a block is flattened by FormatTextElement and FormatChildTextElements into
 * one Unity rich-text string that uses tags such as <b> and <link>. Every text Label gets a cursor
 * manipulator and a link click manipulator built from the injected handlers. FormatLink and
 * FormatImage build standalone elements, and UpdateImageElement later swaps a texture into an
 * image element.
 */
using System.Text;
using Studio.UI.Controls;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using HtmlAgilityPack;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public class HTMLToVisualElementFormatter<TCursor> : IHTMLToVisualElementFormatter
    {
        protected readonly ILinkHandler LinkHandler;
        protected readonly ICursorHandler<TCursor> CursorHandler;
        protected readonly TCursor LinkCursor;

        public HTMLToVisualElementFormatter(ILinkHandler linkHandler, ICursorHandler<TCursor> cursorHandler,
            TCursor linkCursor)
        {
            LinkHandler = linkHandler;
            CursorHandler = cursorHandler;
            LinkCursor = linkCursor;
        }

        /// <summary>
        /// These are virtual factory hooks so a subclass can supply different manipulators, and
        /// every call in this class passes true for onlyOnTextLink.
        /// </summary>
        protected virtual CursorManipulator<TCursor> CreateCursorManipulator(TCursor cursor, bool onlyOnTextLink)
        {
            return new CursorManipulator<TCursor>(CursorHandler, cursor, onlyOnTextLink);
        }

        protected virtual LinkClickManipulator CreateLinkClickManipulator()
        {
            return new LinkClickManipulator(LinkHandler);
        }

        public VisualElement FormatDocument(HtmlNode documentNode)
        {
            var root = new VisualElement();
            root.AddToClassList("web-content");

            // Nodes that yield null, such as whitespace-only text or unknown tags, are skipped, so
            // root only holds formatted children.
            foreach (var childNode in documentNode.ChildNodes)
            {
                if (FormatBlockElement(childNode) is { } childElement)
                    root.Add(childElement);
            }

            return root;
        }

        private VisualElement FormatBlockElement(HtmlNode elementNode)
        {
            if (elementNode.Name == HTMLStrings.NameText)
            {
                // Whitespace-only text between tags is dropped, so the newlines and indentation in
                // the HTML source create no empty paragraphs.
                if (string.IsNullOrWhiteSpace(elementNode.InnerText))
                    return null;

                var stringBuilder = new StringBuilder();
                FormatTextElement(elementNode, stringBuilder, true);

                var label = new Label(stringBuilder.ToString());
                label.AddToClassList(HTMLStrings.BlockElementStyles[HTMLStrings.NameP]);

                label.AddManipulator(CreateCursorManipulator(LinkCursor, true));
                label.AddManipulator(CreateLinkClickManipulator());

                return label;
            }

            // Any tag not in BlockElementStyles is logged and returned as null, so its whole
            // content is lost. This includes inline tags such as a or strong that appear at block
            // level.
            if (!HTMLStrings.BlockElementStyles.TryGetValue(elementNode.Name, out string style))
            {
                Debug.LogError($"Found unexpected block element: {elementNode.Name}");
                return null;
            }
            
            // A block-level br becomes an empty element, and the spacing it gives comes only from
            // its style class.
            if (elementNode.Name == HTMLStrings.NameBR)
            {
                var br = new VisualElement();
                br.AddToClassList(style);
                return br;
            }

            switch (elementNode.Name)
            {
                // Lists recurse through FormatBlockElement, so each li becomes its own Label. A
                // list nested inside an li goes through the inline path instead, where it is
                // logged as unexpected and its text is flattened into the li.
                case HTMLStrings.NameUL:
                case HTMLStrings.NameOL:
                {
                    var element = new VisualElement();
                    element.AddToClassList(style);

                    foreach (var childNode in elementNode.ChildNodes)
                    {
                        if (FormatBlockElement(childNode) is { } childElement)
                            element.Add(childElement);
                    }

                    return element;
                }
                default:
                {
                    // This handles p, pre, headings, li and blockquote. All of the element's
                    // descendants are merged into one rich-text Label.
                    var stringBuilder = new StringBuilder();
                    FormatChildTextElements(elementNode, stringBuilder);

                    var element = new Label(stringBuilder.ToString());
                    element.AddToClassList(style);

                    element.AddManipulator(CreateCursorManipulator(LinkCursor, true));
                    element.AddManipulator(CreateLinkClickManipulator());

                    return element;
                }
            }
        }

        /// <summary>
        /// Processes HTML node as inline text, writing into the given string builder.
        /// </summary>
        private void FormatChildTextElements(HtmlNode elementNode, StringBuilder stringBuilder)
        {
            for (int i = 0; i < elementNode.ChildNodes.Count; i++)
            {
                var childNode = elementNode.ChildNodes[i];
                // Only the final child is flagged as last, so a trailing br adds no empty line:
                // "a<br>b<br>" becomes "a", a newline, then "b".
                FormatTextElement(childNode, stringBuilder, i == elementNode.ChildNodes.Count - 1);
            }
        }

        /// <summary>
        /// Processes HTML node as inline text, writing into the given string builder.
        /// </summary>
        private void FormatTextElement(HtmlNode textNode, StringBuilder stringBuilder, bool isLastChild)
        {
            if (textNode.Name == HTMLStrings.NameText)
            {
                string entityDecoded = HtmlEntity.DeEntitize(textNode.InnerText); // Converts HTML entities (like "&amp;" -> "&")

                stringBuilder.Append(entityDecoded);

                return;
            }

            if (textNode.Name == HTMLStrings.NameBR)
            {
                if (!isLastChild)
                    stringBuilder.AppendLine();

                return;
            }

            if (textNode.Name == HTMLStrings.NameA)
            {
                // An anchor without an href attribute gets an empty link.
                string link = textNode.GetAttributeValue(HTMLStrings.NameHref, string.Empty);
                // The anchor's children become the link text, placed between the <link> opening
                // tag and the shared closing tag.
                stringBuilder.Append(VisualElementUtility.FormatLabelLinkOpeningTag(link));
                FormatChildTextElements(textNode, stringBuilder);
                stringBuilder.Append(VisualElementUtility.LinkClosingTag);
                return;
            }

            if (HTMLStrings.InlineElementTags.TryGetValue(textNode.Name, out string startTag))
            {
                // The closing tag is derived from the opening one, so "<b>" becomes "</b>". This
                // works because each mapped tag contains exactly one "<".
                string endTag = startTag.Replace("<", "</");

                stringBuilder.Append(startTag);
                FormatChildTextElements(textNode, stringBuilder);
                stringBuilder.Append(endTag);
                return;
            }

            // A span adds no formatting of its own, and only its children are written.
            if (textNode.Name == HTMLStrings.NameSpan)
            {
                FormatChildTextElements(textNode, stringBuilder);
                return;
            }

            // Unlike an unknown block tag, an unknown inline tag keeps its text and only loses its
            // own formatting.
            Debug.LogError($"Found unexpected inline element: {textNode.Name}");
            FormatChildTextElements(textNode, stringBuilder);
        }

        public VisualElement FormatLink(string link, string linkText = null)
        {
            // A null or empty linkText shows the URL itself.
            if (string.IsNullOrEmpty(linkText))
                linkText = link;

            var root = new VisualElement();
            root.AddToClassList("web-content");

            var label = new Label(VisualElementUtility.FormatLabelLinkOpeningTag(link) + linkText +
                                  VisualElementUtility.LinkClosingTag);
            label.AddToClassList(HTMLStrings.BlockElementStyles[HTMLStrings.NameP]);

            label.AddManipulator(CreateCursorManipulator(LinkCursor, true));
            label.AddManipulator(CreateLinkClickManipulator());

            root.Add(label);
            return root;
        }

        public VisualElement FormatImage(Texture2D image, out MaintainAspectRatioManipulator manipulator)
        {
            var root = new VisualElement();
            root.AddToClassList("web-content");

            var imageElement = new VisualElement();
            imageElement.AddToClassList("web-content__image");

            root.Add(imageElement);

            // The aspect ratio is width divided by height, so an 800x400 texture gives 2. With no
            // image a placeholder ratio of 1 is used and the manipulator stays disabled.
            manipulator = new MaintainAspectRatioManipulator(image ? (float)image.width / image.height : 1f)
                { Enabled = image != null };
            imageElement.AddManipulator(manipulator);

            // The spinner shows while no texture is set, and UpdateImageElement hides it once one
            // is given.
            var spinner = new LoadingSpinner();
            spinner.AddToClassList("loading-spinner");
            imageElement.Add(spinner);

            // The initial background and width are applied before the manipulator's first Update.
            UpdateImageElement(root, image);

            manipulator.Update();

            return root;
        }

        public void UpdateImageElement(VisualElement imageElementParent, Texture2D image)
        {
            // This expects the layout FormatImage builds: the image element is the first child of
            // the given parent and contains a LoadingSpinner.
            VisualElement imageElement = imageElementParent[0];
            imageElement.style.backgroundImage = new StyleBackground(image);
            // With a texture, the element is as wide as the texture in pixels. Without one,
            // StyleKeyword.Null clears the inline width so the stylesheet decides it.
            imageElement.style.width =
                image ? new StyleLength(image.width) : new StyleLength(StyleKeyword.Null);

            imageElement.Q<LoadingSpinner>().style.display = image ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
