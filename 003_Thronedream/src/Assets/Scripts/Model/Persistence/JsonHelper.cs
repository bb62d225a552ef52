/*
 * Edits and reads JSON strings through Newtonsoft's JObject, using dot-separated property paths
 * such as "a.b.c". Each method parses its input again, walks every key except the last, and
 * returns the re-serialized text. The root must be a JSON object, or JObject.Parse throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telmetra.Thronedream.Model.Persistence
{
    internal static class JsonHelper
    {
        private static readonly JsonSerializer DefaultSerializer = JsonSerializer.CreateDefault();
        /// <summary>
        /// TypeNameHandling.Objects writes a $type entry into each serialized object, so
        /// polymorphic values can be read back.
        /// </summary>
        private static readonly JsonSerializer ObjectTypeHandlingSerializer = JsonSerializer.CreateDefault(
            new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects
            });

        public static bool ContainsKeyWithNonNull(string jsonString, string propertyName)
        {
            var jsonObject = JObject.Parse(jsonString);
            // A key that is present but holds JSON null counts as absent.
            return jsonObject.ContainsKey(propertyName) && jsonObject[propertyName].Type != JTokenType.Null;
        }

        public static string AddProperty(string jsonString, string propertyPath, object propertyValue, bool addObjectTypeInfo = false)
        {
            var jsonObject = JObject.Parse(jsonString);
            // Example: "a.b.c" walks a, then b, and acts on c inside b.
            string[] propertyKeys = propertyPath.Split('.');

            JToken current = jsonObject;
            for (int i = 0; i < propertyKeys.Length - 1; ++i)
            {
                // Missing intermediate keys are created as empty objects. An intermediate that
                // exists but is not an object makes the cast throw.
                if (current[propertyKeys[i]] == null)
                {
                    ((JObject)current).Add(propertyKeys[i], new JObject());
                }
                current = current[propertyKeys[i]];
            }

            var serializer = addObjectTypeInfo
                ? ObjectTypeHandlingSerializer
                : DefaultSerializer;
            ((JObject)current).Add(propertyKeys[^1], JToken.FromObject(propertyValue, serializer));
            return jsonObject.ToString();
        }

        public static string RemoveProperty(string jsonString, string propertyPath)
        {
            var jsonObject = JObject.Parse(jsonString);
            string[] propertyKeys = propertyPath.Split('.');

            JToken current = jsonObject;
            for (int i = 0; i < propertyKeys.Length - 1; ++i)
            {
                if (current[propertyKeys[i]] == null)
                {
                    ((JObject)current).Add(propertyKeys[i], new JObject());
                }
                current = current[propertyKeys[i]];
            }

            ((JObject)current).Remove(propertyKeys[^1]);
            return jsonObject.ToString();
        }

        public static T GetPropertyValue<T>(string jsonString, string propertyPath, T defaultValue = default(T))
        {
            var jsonObject = JObject.Parse(jsonString);
            string[] propertyKeys = propertyPath.Split('.');

            JToken current = jsonObject;
            foreach (string key in propertyKeys)
            {
                // The default is returned when a missing key or a JSON null cuts the path short.
                if (current == null || current.Type == JTokenType.Null)
                {
                    return defaultValue;
                }
                current = current[key];
            }

            // This catches only an absent final key. An explicit JSON null there goes on to
            // ToObject.
            if (current == null)
            {
                return defaultValue;
            }

            return current.ToObject<T>();
        }

        public static string ReplaceProperty(string jsonString, string propertyPath, object newPropertyValue)
        {
            var jsonObject = JObject.Parse(jsonString);
            string[] propertyKeys = propertyPath.Split('.');

            JToken current = jsonObject;
            for (int i = 0; i < propertyKeys.Length - 1; ++i)
            {
                if (current[propertyKeys[i]] == null)
                {
                    ((JObject)current).Add(propertyKeys[i], new JObject());
                }
                current = current[propertyKeys[i]];
            }

            ((JObject)current).Remove(propertyKeys[^1]);
            ((JObject)current).Add(propertyKeys[^1], JToken.FromObject(newPropertyValue));
            return jsonObject.ToString();
        }

        public static string SetProperty(string jsonString, string propertyPath, object propertyValue, bool addObjectTypeInfo = false)
        {
            var jsonObject = JObject.Parse(jsonString);
            string[] propertyKeys = propertyPath.Split('.');

            JToken current = jsonObject;
            for (int i = 0; i < propertyKeys.Length - 1; ++i)
            {
                if (current[propertyKeys[i]] == null)
                {
                    ((JObject)current).Add(propertyKeys[i], new JObject());
                }
                current = current[propertyKeys[i]];
            }

            var serializer = addObjectTypeInfo
                ? ObjectTypeHandlingSerializer
                : DefaultSerializer;
            ((JObject)current)[propertyKeys[^1]] = JToken.FromObject(propertyValue, serializer);
            return jsonObject.ToString();
        }
    }
}
