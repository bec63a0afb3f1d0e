/*
 * Builds Json.NET settings that register ten project converters, from Vector2JsonConverter to
 * BiDictionaryJsonConverter, and Create wraps those settings in a ready serializer.
 */
using System.IO;
using Newtonsoft.Json;

namespace Melvezo
{
    public class MelvezoJsonSerializer
    {
        public static JsonSerializerSettings CreateSettings()
        {
            var setting = new JsonSerializerSettings();
            setting.Converters.Add(new Vector2JsonConverter());
            setting.Converters.Add(new Vector3JsonConverter());
            setting.Converters.Add(new Vector4JsonConverter());
            setting.Converters.Add(new QuaternionJsonConverter());
            setting.Converters.Add(new PointIJsonConverter());
            setting.Converters.Add(new PointFJsonConverter());
            setting.Converters.Add(new RectIJsonConverter());
            setting.Converters.Add(new RectFJsonConverter());
            setting.Converters.Add(new List2DJsonConverter());
            setting.Converters.Add(new BiDictionaryJsonConverter());
            return setting;
        }

        public static JsonSerializer Create()
        {
            // Each call builds new settings with new converter instances, so serializers share no
            // converters.
            return JsonSerializer.Create(CreateSettings());
        }
    }
}
