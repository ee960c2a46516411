/*
 * Checks that HTMLToVisualElementFormatter turns an HTML paragraph into one rich-text Label under
 * a root carrying the "web-content" class, and that link pointer events on that label reach the
 * link and cursor handlers. One Handler object serves as both handlers, so a single log shows the
 * order of calls across both roles.
 */
using System.Collections.Generic;
using HtmlAgilityPack;
using Studio.UI.Handler;
using Studio.UI.Utility;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;
using Xunit;

namespace Program.Tests.UI
{
    public class HTMLToVisualElementFormatterTests
    {
        const string Url = "http://127.0.0.1/help";

        /// <summary>
        /// Each callback appends one string to Log, so the test can compare the whole call sequence
        /// with one assertion.
        /// </summary>
        class Handler : ILinkHandler, ICursorHandler<string>
        {
            public readonly List<string> Log = new();
            public void OpenLink(string link) => Log.Add("open " + link);
            public void UpdateState(string state) => Log.Add(state);
            public void ResetState() => Log.Add("reset");
        }

        [Fact]
        public void ParagraphBecomesOneRichTextLabelWhoseLinkReachesTheHandlers()
        {
            var handler = new Handler();
            // The third argument is the state given to UpdateState on hover, so "link cursor" is
            // the log entry expected first.
            var formatter = new HTMLToVisualElementFormatter<string>(handler, handler, "link cursor");
            var document = new HtmlDocument();
            document.LoadHtml($"<p>Hi <strong>bold</strong> <a href=\"{Url}\">help</a></p>");

            VisualElement root = formatter.FormatDocument(document.DocumentNode);

            Assert.True(root.ClassListContains("web-content"));
            Assert.Equal(1, root.childCount);
            var label = Assert.IsType<Label>(root[0]);
            Assert.True(label.ClassListContains("web-content__p"));
            // strong becomes a b tag, and the anchor becomes a link tag carrying its href, wrapped
            // in colour and underline tags.
            Assert.Equal($"Hi <b>bold</b> <link=\"{Url}\"><color=#42C0FB><u>help</u></color></link>", label.text);

            label.SendEvent(LinkEvent<PointerOverLinkTagEvent>());
            label.SendEvent(LinkEvent<PointerUpLinkTagEvent>());
            label.SendEvent(LinkEvent<PointerOutLinkTagEvent>());
            // Hover passes the cursor state, pointer-up opens the event's linkID, and leaving the
            // link resets the state.
            Assert.Equal(new[] { "link cursor", "open " + Url, "reset" }, handler.Log);
        }

        [Fact]
        public void AnAnchorWithoutHrefKeepsItsTextWithAnEmptyLink()
        {
            var handler = new Handler();
            var document = new HtmlDocument();
            document.LoadHtml("<p>See <a>help</a></p>");

            VisualElement root = new HTMLToVisualElementFormatter<string>(handler, handler, "link cursor").FormatDocument(document.DocumentNode);

            // Without an href, the anchor text keeps its styling and the link tag gets an empty
            // value.
            Assert.Equal("See <link=\"\"><color=#42C0FB><u>help</u></color></link>", Assert.IsType<Label>(root[0]).text);
        }

        // The engine finds the link under the pointer and sets its ID; the stand-in lays out no text, so the test sets it.
        static T LinkEvent<T>() where T : PointerLinkTagEvent<T>, new()
        {
            T e = PointerLinkTagEvent<T>.GetPooled();
            typeof(T).GetProperty("linkID").SetValue(e, Url);
            return e;
        }
    }
}
