/*
 * Declares a Color preference asset and a Json.NET converter that writes a Color as a string and
 * reads it back through the colour utility.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;
using System;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/ColorPreference")]
    public class ColorPreference : PreferenceBase<Color>
    {
    }

    public class JsonColorHandler : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // The result is whatever colour the utility leaves in its out value. Black comes
                // back only when this block throws, after the exception is logged.
                MyColorUtil.TryParseStringToColor($"{reader.Value}", out Color color);
                return color;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return Color.black;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string str = MyColorUtil.ColorToString((Color)value);
            writer.WriteValue(str);
        }
    }
}
