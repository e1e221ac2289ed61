// Stand-in for Procurios.Public.JSON, the one-file JSON decoder that 020 (and 006) call, which no
// registry serves. Only JsonDecode: an object becomes a Hashtable, an array an ArrayList, a number
// a double, true/false a bool, null null, a string a string. Text that is not JSON gives null.
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Procurios.Public
{
    public class JSON
    {
        public static object JsonDecode(string json)
        {
            if (json == null)
                return null;
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.DateParseHandling = DateParseHandling.None;
                settings.FloatParseHandling = FloatParseHandling.Double;
                return ToValue(JsonConvert.DeserializeObject<JToken>(json, settings));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToValue(JToken token)
        {
            if (token == null)
                return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                        table[property.Name] = ToValue(property.Value);
                    return table;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in (JArray)token)
                        list.Add(ToValue(item));
                    return list;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value == null ? null : ((JValue)token).Value.ToString();
            }
        }
    }
}
