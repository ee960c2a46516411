/*
 * A key source, IPartKeyRetriever, maps an item number to a key; the XML writer adds that key to
 * the item only when it is non-empty.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik.Models.Wanted
{
    public interface IPartKeyRetriever
    {
        UniTask<string> GetKeyForId(string partId);
    }

    /// <summary>
    /// Writes a wanted list as the service's inventory XML. Parts without an item number are left
    /// out and counted as unknown.
    /// </summary>
    public static class WantedListXML
    {
        /// <summary>
        /// Parts are handled one at a time, each key lookup awaited before the next part; three
        /// parts with one empty number give two ITEM elements and a count of 1. A null keyRetriever
        /// just omits every ITEMKEY, but parts must not be null.
        /// </summary>
        public static async UniTask<WantedXMLResult> GenerateWantedXMLAsync(List<WantedPriviNexPart> parts, IPartKeyRetriever keyRetriever)
        {
            var result = new WantedXMLResult();
            var inventory = new XElement("INVENTORY");
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part.ItemNumber))
                {
                    result.NumberOfUnknownItems++;
                    continue;
                }

                var item = new XElement("ITEM",
                    new XElement("ITEMTYPE", part.ItemType),
                    new XElement("ITEMID", part.ItemNumber),
                    new XElement("COLOR", part.ColorId),
                    new XElement("MINQTY", part.MinimumQuantity));
                var key = keyRetriever == null ? null : await keyRetriever.GetKeyForId(part.ItemNumber);
                if (!string.IsNullOrEmpty(key))
                {
                    item.Add(new XElement("ITEMKEY", key));
                }
                inventory.Add(item);
            }

            // XElement.ToString gives indented text with no XML declaration.
            result.XML = inventory.ToString();
            return result;
        }
    }
}
