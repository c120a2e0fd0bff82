/*
 * Reads and writes BaseSettingModel JSON polymorphically, using the SettingType property stored in
 * each object to decide which derived model to create. Writing emits the runtime type's
 * properties; reading loads the object, picks the type, then fills it.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfStamper.Models;

namespace PdfStamper.Serializing
{
    public class SettingsJsonConverter :
        JsonConverter<BaseSettingModel>
    {
        /// <summary>
        /// Holds no converters, so using it inside this converter cannot re-enter WriteJson or
        /// ReadJson and recurse without end.
        /// </summary>
        static readonly JsonSerializer EmptySerializer = new JsonSerializer();
        
        public override void WriteJson(JsonWriter writer, BaseSettingModel value, JsonSerializer serializer)
        {
            // FromObject uses the runtime type, so derived properties such as Image and
            // StampHeader are written alongside SettingType.
            var jsonObject = JObject.FromObject(value, EmptySerializer);
            jsonObject.WriteTo(writer);
        }

        public override BaseSettingModel ReadJson(JsonReader reader, Type objectType, BaseSettingModel existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // Lookup ignores case, so "settingType" also matches.
            if (!jsonObject.TryGetValue(nameof(BaseSettingModel.SettingType), StringComparison.OrdinalIgnoreCase, out JToken rawSettingType))
                throw new JsonException($"Missing or invalid '{nameof(BaseSettingModel.SettingType)}' property in {typeof(BaseSettingModel).Name} JSON");
            
            // Accepts the enum's integer, as written by default here, or its name; for example 1
            // or "IntoProduction" selects IntoProduction.
            var settingType = rawSettingType.ToObject<SettingType>();
            BaseSettingModel result;
            switch (settingType)
            {
                case SettingType.Signature:
                    result = new SignatureSettingModel();
                    break;
                case SettingType.IntoProduction:
                    result = new IntoProductionSettingModel();
                    break;
                default:
                    throw new JsonException($"Unknown {nameof(BaseSettingModel.SettingType)}: {settingType}");
            }

            // SettingType has no setter, so Populate skips it and the constructor's value stands;
            // existingValue is not used.
            EmptySerializer.Populate(jsonObject.CreateReader(), result);
            return result;
        }
    }
}
