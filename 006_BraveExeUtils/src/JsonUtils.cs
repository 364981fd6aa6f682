/*
 * Typed accessors over Newtonsoft JSON tokens. Each Is* check compares the token's JTokenType, and
 * each To* and Read*Field method checks the expected type first and throws InvalidCastException on
 * a mismatch instead of converting. Read*Field methods go through ReadField, which requires an
 * object token, and then check the field's type. The domain Read* methods build on ReadObjectField
 * or ReadArrayField and hand the result to that type's Deserialize method or constructor.
 * TryReadField wraps any reader so that every failure becomes an empty Optional, and WriteField
 * stores values by serializing them with JToken.FromObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace Utils
{
    public class JsonUtils
    {
        /// <summary>
        /// Like the other Is* checks, this reads Type directly, so a null token throws
        /// NullReferenceException rather than returning false.
        /// </summary>
        public static Boolean IsObject(JToken maybeObject)
        {
            return maybeObject.Type == JTokenType.Object;
        }

        public static Boolean IsString(JToken maybeString)
        {
            return maybeString.Type == JTokenType.String;
        }

        public static Boolean IsInt(JToken maybeInt)
        {
            return maybeInt.Type == JTokenType.Integer;
        }

        public static Boolean IsFloat(JToken maybeFloat)
        {
            return maybeFloat.Type == JTokenType.Float;
        }

        public static Boolean IsBool(JToken maybeBool)
        {
            return maybeBool.Type == JTokenType.Boolean;
        }

        public static Boolean IsArray(JToken maybeArray)
        {
            return maybeArray.Type == JTokenType.Array;
        }

        /// <summary>
        /// The type check runs before the as-cast, so a wrong type throws instead of yielding null.
        /// </summary>
        public static JObject ToObject(JToken maybeObject)
        {
            if (!IsObject(maybeObject))
            {
                throw new InvalidCastException();
            }
            return maybeObject as JObject;
        }

        public static JToken[] ToArray(JToken maybeArray)
        {
            if (!IsArray(maybeArray))
            {
                throw new InvalidCastException();
            }
            // Enumerating a JArray yields its elements in order, so [1, "a"] becomes a two-element
            // array; the elements themselves are not converted.
            return maybeArray.Select(token => token).ToArray();
        }

        /// <summary>
        /// This is static and takes a JToken, so it does not override object.ToString; it is the
        /// overload that ToStringArray passes as a method group.
        /// </summary>
        public static String ToString(JToken maybeString)
        {
            if (!IsString(maybeString))
            {
                throw new InvalidCastException();
            }
            return maybeString.ToObject<String>();
        }

        /// <summary>
        /// Converts element by element and stops with InvalidCastException at the first non-object,
        /// so no partial array is returned.
        /// </summary>
        public static JObject[] ToObjectArray(JToken[] maybeObjectArray)
        {
            return maybeObjectArray.Select(ToObject).ToArray();
        }

        public static String[] ToStringArray(JToken[] maybeStringArray)
        {
            return maybeStringArray.Select(ToString).ToArray();
        }

        /// <summary>
        /// Reads a single JSON value of any type from the file; the using block closes the reader
        /// once parsing ends, and a missing file or malformed JSON throws.
        /// </summary>
        public static JToken ReadJsonFile(String filePath)
        {
            using (StreamReader reader = File.OpenText(filePath))
            {
                return JToken.ReadFrom(new JsonTextReader(reader));
            }
        }

        /// <summary>
        /// Overwrites the whole file with the token's text, which JToken.ToString produces as
        /// indented JSON; the directory must already exist.
        /// </summary>
        public static void WriteJsonFile(String filePath, JToken json)
        {
            File.WriteAllText(filePath, json.ToString());
        }

        /// <summary>
        /// A missing field gives null from the JObject indexer, so the callers' type checks then
        /// throw on it; only the container's type is checked here.
        /// </summary>
        public static JToken ReadField(JToken maybeObject, String fieldName)
        {
            if (!IsObject(maybeObject))
            {
                throw new InvalidCastException();
            }
            return maybeObject[fieldName];
        }

        public static JObject ReadObjectField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsObject(fieldValue))
            {
                throw new InvalidCastException();
            }
            return fieldValue as JObject;
        }

        /// <summary>
        /// Example: {"n": "x"} gives "x" for field "n", while {"n": 5} throws InvalidCastException
        /// because numbers are not converted to text.
        /// </summary>
        public static String ReadStringField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsString(fieldValue))
            {
                throw new InvalidCastException();
            }
            return fieldValue.ToObject<String>();
        }

        public static JToken[] ReadArrayField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsArray(fieldValue))
            {
                throw new InvalidCastException();
            }
            return fieldValue.ToArray();
        }

        public static String[] ReadStringArrayField(JToken maybeObject, String fieldName)
        {
            JToken[] fieldValues = ReadArrayField(maybeObject, fieldName);
            // All elements are checked before any conversion, so ["a", 1] throws without producing
            // any output.
            if (!fieldValues.All(IsString))
            {
                throw new InvalidCastException();
            }
            return fieldValues.Select((JToken fieldValue) => fieldValue.ToObject<String>()).ToArray();
        }

        /// <summary>
        /// The string is read with the same checks as ReadStringField and then expanded by envVars
        /// before it is returned.
        /// </summary>
        public static String ReadPathField(JToken maybeObject, String fieldName, EnvVars envVars)
        {
            String path = ReadStringField(maybeObject, fieldName);
            return envVars.ExpandPath(path);
        }

        public static Int32 ReadIntField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsInt(fieldValue))
            {
                throw new InvalidCastException();
            }
            // Only JTokenType.Integer passes, so 5.0, which Newtonsoft reads as a Float token, is
            // rejected even though its value is whole.
            return fieldValue.ToObject<Int32>();
        }

        public static Single ReadFloatField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            // Only Float tokens pass: 2.5 and 3.0 are accepted, while 3 is an Integer token and
            // throws InvalidCastException.
            if (!IsFloat(fieldValue))
            {
                throw new InvalidCastException();
            }
            return fieldValue.ToObject<Single>();
        }

        /// <summary>
        /// Accepts only an integer that names a defined member. With BrApiLogSeverity, 6 gives
        /// Error and -2 gives VVerbose, while 10 throws. Enum.IsDefined with an Int32 argument also
        /// throws ArgumentException if EnumT is not an enum with an Int32 underlying type.
        /// </summary>
        public static EnumT ReadEnumField<EnumT>(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsInt(fieldValue))
            {
                throw new InvalidCastException();
            }
            Int32 intValue = fieldValue.ToObject<Int32>();
            if (!Enum.IsDefined(typeof(EnumT), intValue))
            {
                throw new InvalidCastException();
            }
            return (EnumT)Enum.ToObject(typeof(EnumT), intValue);
        }

        public static Boolean ReadBoolField(JToken maybeObject, String fieldName)
        {
            JToken fieldValue = ReadField(maybeObject, fieldName);
            if (!IsBool(fieldValue))
            {
                throw new InvalidCastException();
            }
            return fieldValue.ToObject<Boolean>();
        }

        /// <summary>
        /// Each domain reader below requires the field to be the stated JSON container and hands it
        /// to the type's own Deserialize method or constructor.
        /// </summary>
        public static BrowserInfo ReadBrowserInfo(JToken maybeObject, String fieldName)
        {
            return BrowserInfo.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static IsEnabledDataV1 ReadIsEnabledDataV1(JToken maybeObject, String fieldName)
        {
            return IsEnabledDataV1.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static IsEnabledDataV12 ReadIsEnabledDataV12(JToken maybeObject, String fieldName)
        {
            return IsEnabledDataV12.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static IsEnabledDataV14 ReadIsEnabledDataV14(JToken maybeObject, String fieldName)
        {
            return IsEnabledDataV14.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static IsEnabledDataV21 ReadIsEnabledDataV21(JToken maybeObject, String fieldName)
        {
            return IsEnabledDataV21.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static IsEnabledDataV22 ReadIsEnabledDataV22(JToken maybeObject, String fieldName)
        {
            return IsEnabledDataV22.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static PhishingSourceSitesData ReadPhishingSourceSites(JToken maybeObject,
            String fieldName)
        {
            return PhishingSourceSitesData.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedPhishingNavSeqData ReadPhishingNavigationSequences(
            JToken maybeObject, String fieldName)
        {
            // Unlike its neighbours, this reader takes an array field and passes the elements to a
            // constructor.
            return new SerializedPhishingNavSeqData(ReadArrayField(maybeObject, fieldName));
        }

        public static SerializedNewTabPageUrlsV7 ReadNewTabPageUrlsV7(
            JToken maybeObject, String fieldName)
        {
            return SerializedNewTabPageUrlsV7.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedNewTabPageUrlsV12 ReadNewTabPageUrlsV12(
            JToken maybeObject, String fieldName)
        {
            return SerializedNewTabPageUrlsV12.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedIntranetSitesV20 ReadIntranetSitesV20(
            JToken maybeObject, String fieldName)
        {
            return SerializedIntranetSitesV20.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedIPConfigV22 ReadIPConfigV22(
            JToken maybeObject, String fieldName)
        {
            return SerializedIPConfigV22.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedIPConfigV28 ReadIPConfigV28(
            JToken maybeObject, String fieldName)
        {
            return SerializedIPConfigV28.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        public static SerializedIPConfigV33 ReadIPConfigV33(
            JToken maybeObject, String fieldName)
        {
            return SerializedIPConfigV33.Deserialize(ReadObjectField(maybeObject, fieldName));
        }

        /// <summary>
        /// Every element must be an object; the first one that isn't throws InvalidCastException
        /// from ToObject.
        /// </summary>
        public static BrandLogo[] ReadBrandLogoArray(JToken maybeObject, String fieldName)
        {
            return ReadArrayField(maybeObject, fieldName).Select(
                fieldValue => BrandLogo.Deserialize(ToObject(fieldValue))).ToArray();
        }

        /// <summary>
        /// Any exception from readField, including a missing field or a wrong type, becomes None. A
        /// successful result goes through the implicit conversion to Optional, so a reader that
        /// returns null also yields None. Usage: TryReadField(obj, "n", ReadIntField).
        /// </summary>
        public static Optional<T> TryReadField<T>(JToken maybeObject, String fieldName, Func<JToken, String, T> readField)
        {
            try
            {
                return readField(maybeObject, fieldName);
            }
            catch (Exception)
            {
                return Optional<T>.None();
            }
        }

        /// <summary>
        /// Adds or replaces the field; this overload is picked when the static type is JToken, so
        /// it checks first that the token is an object.
        /// </summary>
        public static void WriteField<T>(JToken maybeObject, String fieldName, T fieldValue)
        {
            if (!IsObject(maybeObject))
            {
                throw new InvalidCastException();
            }
            maybeObject[fieldName] = JToken.FromObject(fieldValue);
        }

        /// <summary>
        /// Chosen over the JToken overload when the argument is statically a JObject, so no type
        /// check is needed.
        /// </summary>
        public static void WriteField<T>(JObject jsonObject, String fieldName, T fieldValue)
        {
            jsonObject[fieldName] = JToken.FromObject(fieldValue);
        }
    }
}
