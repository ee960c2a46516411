/*
 * Writes a WantedList as XML to a caller-supplied TextWriter. The output is an INVENTORY root with
 * one ITEM per entry, each holding ITEMTYPE, ITEMID, COLOR and MINQTY children. It is tab-indented
 * and has no XML declaration. The writer owns the XmlWriter it creates and disposes it in Dispose.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using Script.DataModels;
using Cysharp.Threading.Tasks;

namespace Script.Supports
{
    public class WantedListXmlWriter : IDisposable
    {
        private readonly XmlWriter _xmlWriter;

        public WantedListXmlWriter(TextWriter textWriter)
        {
            // Async must be true for the awaited Write*Async calls below to be allowed.
            _xmlWriter = XmlWriter.Create(textWriter, new XmlWriterSettings
            {
                Async = true,
                Encoding = Encoding.UTF8,
                Indent = true,
                IndentChars = "\t",
                OmitXmlDeclaration = true,
            });
        }

        public async UniTask WriteAsync(WantedList wantedList)
        {
            await _xmlWriter.WriteStartElementAsync(null, "INVENTORY", null);

            // For example, a part with number 3001, color 11 and quantity 4 becomes an ITEM with
            // ITEMID 3001, COLOR 11 and MINQTY 4, each on its own indented line.
            foreach (WantedItem part in wantedList.Items)
            {
                await _xmlWriter.WriteStartElementAsync(null, "ITEM", null);

                // ITEMTYPE
                await _xmlWriter.WriteStartElementAsync(null, "ITEMTYPE", null);
                await _xmlWriter.WriteStringAsync(part.ItemType.Letter());
                await _xmlWriter.WriteEndElementAsync();

                // ITEMID
                await _xmlWriter.WriteStartElementAsync(null, "ITEMID", null);
                await _xmlWriter.WriteStringAsync(part.ItemNumber);
                await _xmlWriter.WriteEndElementAsync();

                // COLOR
                await _xmlWriter.WriteStartElementAsync(null, "COLOR", null);
                // WriteValue writes the number through XML's typed conversion rather than as
                // caller-formatted text.
                _xmlWriter.WriteValue(part.ColorId);
                await _xmlWriter.WriteEndElementAsync();

                // MINQTY
                await _xmlWriter.WriteStartElementAsync(null, "MINQTY", null);
                _xmlWriter.WriteValue(part.Quantity);
                await _xmlWriter.WriteEndElementAsync();

                // Closes ITEM; the four child elements above must each be closed first so the
                // nesting stays balanced.
                await _xmlWriter.WriteEndElementAsync();
            }

            await _xmlWriter.WriteEndElementAsync();
            // Flushing pushes buffered output into the TextWriter so the caller sees the full
            // document before Dispose.
            await _xmlWriter.FlushAsync();
        }

        public void Dispose()
        {
            _xmlWriter.Dispose();
        }
    }
}
