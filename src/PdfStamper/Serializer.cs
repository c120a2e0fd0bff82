/*
 * Converts stamp positions and setting-item lists to and from JSON with Newtonsoft.Json. Writing
 * produces indented text; positions are read from a stream, settings from a string.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using Newtonsoft.Json;
using PdfStamper.Models;
using System.IO;

namespace PdfStamper
{
    public static class Serializer
    {
        public static string SerializeToJson(StampPosition position)
        {            
            return JsonConvert.SerializeObject(position, new JsonSerializerSettings { Formatting = Formatting.Indented });
        }

        public static StampPosition DeserializeFromStream(Stream stream)
        {
            // Disposing these readers also closes the caller's stream, so it cannot be read again
            // afterwards.
            using (var sr = new StreamReader(stream))
            using (var reader = new JsonTextReader(sr))
            {
                var ser = new JsonSerializer();
                return ser.Deserialize<StampPosition>(reader);
            }
        }

        public static IEnumerable<SettingItemModel> DeserializeSettings(string jsonString)
        {
            // Null or empty input returns null rather than an empty sequence, so callers must
            // check for null.
            return string.IsNullOrEmpty(jsonString) ? null : JsonConvert.DeserializeObject<IEnumerable<SettingItemModel>>(jsonString);
        }

        public static string SerializeSettings(IEnumerable<SettingItemModel> settings)
        {
            return JsonConvert.SerializeObject(settings, new JsonSerializerSettings { Formatting = Formatting.Indented });
        }
    }
}
