using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PriviNex.Backend.Framework
{
    /// <summary>
    /// The user's keyboard shortcuts: lower-case key strings ("ctrl+z") to commands, stored by
    /// command name. UpdateDate counts the migrations applied to the saved map.
    /// </summary>
    public class KeyboardShortcutPref
    {
        public int UpdateDate { get; set; }
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic { get; } = new Dictionary<string, KeyboardShortcutItemT>();

        public KeyboardShortcutPref() { }

        public KeyboardShortcutPref(string contents)
        {
            if (!string.IsNullOrEmpty(contents))
                JsonConvert.PopulateObject(contents, this);
        }

        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
