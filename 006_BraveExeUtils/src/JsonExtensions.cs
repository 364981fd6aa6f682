using System;
using Newtonsoft.Json.Linq;

namespace Utils
{
    public static class JsonExtensions
    {
        public static void WriteField<T>(this JObject jsonObject, String fieldName, T fieldValue)
        {
            JsonUtils.WriteField(jsonObject, fieldName, fieldValue);
        }
    }
}
