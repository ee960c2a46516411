// Stand-in for the sharpPDF library: its document and pages hand on to PDFsharp (sizes in points, y from the page's foot).
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace sharpPDF
{
    public class pdfDocument
    {
        readonly PdfDocument _document = new PdfDocument();

        public pdfDocument(string title, string author, bool persistent)
        {
            _document.Info.Title = title;
            _document.Info.Author = author;
        }

        public pdfPage addPage(int height, int width)
        {
            PdfPage page = _document.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            return new pdfPage(page);
        }

        public void createPDF(string outputFile)
        {
            _document.Save(outputFile);
        }
    }

    public class pdfPage
    {
        readonly PdfPage _page;

        internal pdfPage(PdfPage page)
        {
            _page = page;
        }

        // Draws a JPEG of height x width pixels at (x, y), scaled to newHeight x newWidth.
        public void addImage(byte[] jpeg, int x, int y, int height, int width, int newHeight, int newWidth)
        {
            using XGraphics graphics = XGraphics.FromPdfPage(_page);
            using XImage image = XImage.FromStream(new MemoryStream(jpeg));
            graphics.DrawImage(image, x, _page.Height.Point - y - newHeight, newWidth, newHeight);
        }
    }
}
