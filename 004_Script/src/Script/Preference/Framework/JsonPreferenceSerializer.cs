using Newtonsoft.Json;

namespace Script.Preference.Framework
{
    public class JsonPreferenceSerializer : IPreferenceSerializer
    {
        public string Serialize<T>(in T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T Deserialize<T>(string value, in T currentValue)
        {
            // Primitives, arrays and null currents are replaced outright; PopulateObject cannot fill them.
            if (currentValue == null || typeof(T).IsPrimitive || typeof(T).IsArray)
            {
                return JsonConvert.DeserializeObject<T>(value);
            }
            
            // Data could be collection item or class/struct
            object data = currentValue;
            JsonConvert.PopulateObject(value, data);
            return (T) data;
        }
    }
}
