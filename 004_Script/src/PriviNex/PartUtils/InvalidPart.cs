/*
 * Describes parts to be replaced: each InvalidPart pairs a source with a replacement, and
 * InvalidPartMap builds a lookup keyed by source from its list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriviNex.PartUtils {
public class InvalidPart {
    public string source;
    public string replacement;

    public string BLItemNo;
    public InvalidPartType Type;
}

public class InvalidPartMap {
    public readonly List<InvalidPart> PartsList = new List<InvalidPart>();
    /// <summary>
    /// Excluded from XML serialization and rebuilt by UpdateDictionary.
    /// </summary>
    [XmlIgnore] public Dictionary<string, InvalidPart> PartsDictionary;

    public void UpdateDictionary() {
        if (PartsDictionary == null) {
            PartsDictionary = new Dictionary<string, InvalidPart>();
        }

        PartsDictionary.Clear();

        foreach (var part in PartsList) {
            // Add throws on a repeated source.
            PartsDictionary.Add(part.source, part);
        }
    }
}
}
