/*
 * Parses HTML with HtmlAgilityPack and appends the formatter's elements for the whole document to
 * one parent element. Clear removes everything under that parent, including content not added
 * here.
 */
using HtmlAgilityPack;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    public interface IWebContentViewComponent
    {
        void Clear();
        void AddHTML(string html);
    }

    /// <summary>
    /// Fills its parent element with web content turned into elements by the formatter.
    /// </summary>
    public class WebContentViewComponent : IWebContentViewComponent
    {
        private readonly VisualElement _parentElement;
        private readonly IHTMLToVisualElementFormatter _formatter;

        public WebContentViewComponent(VisualElement parentElement, IHTMLToVisualElementFormatter formatter)
        {
            _parentElement = parentElement;
            _formatter = formatter;
        }

        public void Clear()
        {
            _parentElement.Clear();
        }

        public void AddHTML(string html)
        {
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);
            // Each call appends to what is already there. Repeated AddHTML calls stack their
            // content in call order until Clear.
            _parentElement.Add(_formatter.FormatDocument(htmlDocument.DocumentNode));
        }
    }
}
