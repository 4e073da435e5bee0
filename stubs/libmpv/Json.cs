// Stand-in for the outside mpv wrapper library: its JSON helper, handing on to System.Text.Json.
using System.IO;
using System.Text.Json;

namespace libmpv
{
    public static class Json
    {
        public static class JsonSerializer
        {
            private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };

            public static T DeserializeObject<T>(Stream stream) => System.Text.Json.JsonSerializer.Deserialize<T>(stream, Options);

            public static void SerializeObject(Stream stream, object value) =>
                System.Text.Json.JsonSerializer.Serialize(stream, value, value?.GetType() ?? typeof(object), Options);
        }
    }
}
