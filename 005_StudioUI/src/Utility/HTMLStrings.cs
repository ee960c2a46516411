using System.Collections.Generic;

namespace Studio.UI.Utility
{
    /// <summary>
    /// Contains style names and some HTML element names that require any special handling when formatting HTML
    /// </summary>
    public static class HTMLStrings
    {
        /// <summary>
        /// Maps each supported block tag to its USS class. pre shares the paragraph style, and any
        /// tag not listed here is logged as unexpected and dropped.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> BlockElementStyles = new Dictionary<string, string>()
        {
            { "p", "web-content__p"},
            { "pre", "web-content__p"},
            { "h1", "web-content__h1"},
            { "h2", "web-content__h2"},
            { "h3", "web-content__h3"},
            { "h4", "web-content__h4"},
            { "h5", "web-content__h5"},
            { "h6", "web-content__h6"},
            { "ul", "web-content__ul"},
            { "ol", "web-content__ol"},
            { "li", "web-content__li"},
            { "blockquote", "web-content__blockquote"},
            { "br", "web-content__br"}
        };
        
        /// <summary>
        /// Maps inline HTML tags to rich-text tags. Each closing tag is derived by inserting a
        /// slash, so every value here must be a single plain opening tag without attributes.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> InlineElementTags = new Dictionary<string, string>()
        {
            { "strong", "<b>" },
            { "em", "<i>" },
            { "u", "<u>" },
            { "s", "<s>" },
            { "sub", "<sub>" },
            { "sup", "<sup>" },
        };
        
        public const string NameBR = "br"; // Line break
        public const string NameUL = "ul"; // Unordered list
        public const string NameOL = "ol"; // Ordered list
        /// <summary>
        /// This is the node name HtmlAgilityPack gives text nodes.
        /// </summary>
        public const string NameText = "#text"; // HTML element name for text nodes
        public const string NameP = "p"; // Paragraph
        public const string NameA = "a"; // Anchor (link)
        public const string NameSpan = "span"; // Inline container
        public const string NameHref = "href"; // The attribute name for the link in an anchor element
    }
}
