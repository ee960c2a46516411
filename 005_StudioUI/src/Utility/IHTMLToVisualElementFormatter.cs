/*
 * Declares a contract that turns a parsed HtmlAgilityPack document node into a single UI Toolkit
 * VisualElement.
 */
using HtmlAgilityPack;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public interface IHTMLToVisualElementFormatter
    {
        VisualElement FormatDocument(HtmlNode documentNode);
    }
}
