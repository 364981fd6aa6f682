using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValneMex
{
    /// <summary>
    /// Reads JSON text into plain values: objects -> Dictionary&lt;string, object&gt;, arrays -> List&lt;object&gt;,
    /// whole numbers -> long, other numbers -> double, strings, bools and null. Empty or bad text throws FormatException.
    /// </summary>
    public class JsonParser
    {
        private readonly string mText;

        public JsonParser(string text)
        {
            mText = text;
        }

        public object Parse()
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(mText ?? ""))
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Double
                })
                {
                    JToken token = JToken.ReadFrom(reader);
                    if (reader.Read())
                    {
                        throw new FormatException("Unexpected text after the JSON value");
                    }
                    return ToValue(token);
                }
            }
            catch (JsonException e)
            {
                throw new FormatException(e.Message, e);
            }
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in (JObject)token)
                    {
                        dict[property.Key] = ToValue(property.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(ToValue(item));
                    }
                    return list;
                case JTokenType.Integer:
                    if (((JValue)token).Value is long l)
                    {
                        return l;
                    }
                    throw new FormatException("Number out of range: " + token);
                default:
                    return ((JValue)token).Value;
            }
        }
    }

    /// <summary>Typed reads of the values JsonParser gives; a missing or other-typed value reads as 0, false or "".</summary>
    public static class Value
    {
        public static object Get(Dictionary<string, object> dict, string key)
        {
            object value = null;
            dict?.TryGetValue(key, out value);
            return value;
        }

        public static long AsLong(object value)
        {
            if (value is long l) return l;
            if (value is int i) return i;
            if (value is double d) return checked((long)d);
            return 0;
        }

        public static int AsInt(object value) => checked((int)AsLong(value));

        public static bool AsBool(object value) => value is bool b && b;

        public static string AsString(object value) => value as string ?? "";
    }

    public static class JsonSerialiser
    {
        public static string Serialise(object value) => JsonConvert.SerializeObject(value);
    }
}
