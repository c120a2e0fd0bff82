/*
 * Converts stamp positions and the settings dictionary to and from JSON; settings go through a
 * custom converter so each list entry comes back as its concrete derived model.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PdfStamper.Models;

namespace PdfStamper.Serializing
{
    public static class Serializer
    {
        /// <summary>
        /// Shared by the settings and position writers; the converter handles every
        /// BaseSettingModel element inside the dictionary lists.
        /// </summary>
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings()
                    {
                        Converters = new List<JsonConverter>() { new SettingsJsonConverter() },
                        Formatting = Formatting.Indented
                    };

        public static string SerializeToJson(StampPosition position)
        {
            return JsonConvert.SerializeObject(position, SerializerSettings);
        }
        public static StampPosition DeserializeFromStream(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                // A plain serializer without the shared settings; StampPosition needs no custom
                // converter, and disposing the readers also closes the caller's stream.
                var serializer = new JsonSerializer();
                return serializer.Deserialize<StampPosition>(reader);
            }
        }

        public static Dictionary<string, List<BaseSettingModel>> DeserializeSettings(string jsonString)
        {
            // A null or empty string yields an empty dictionary rather than null.
            return string.IsNullOrEmpty(jsonString) ? new Dictionary<string, List<BaseSettingModel>>() : JsonConvert.DeserializeObject<Dictionary<string, List<BaseSettingModel>>>(jsonString, SerializerSettings);
        }

        public static string SerializeSettings(Dictionary<string, List<BaseSettingModel>> stampSettings)
        {
            return JsonConvert.SerializeObject(stampSettings, SerializerSettings);
        }
    }
}
