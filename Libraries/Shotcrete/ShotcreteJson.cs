using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shotcrete
{
    /// <summary>
    /// The one JSON form of the Shotcrete library's files: indented, enumerations by name.
    /// </summary>
    internal static class ShotcreteJson
    {
        private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        internal static string Serialize<T>(T value) => JsonSerializer.Serialize(value, s_Options);

        internal static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, s_Options);

        /// <summary>
        /// Writes the value to the file, creating nothing but the file: a missing folder throws.
        /// </summary>
        internal static void Write<T>(string path, T value) => File.WriteAllText(path, Serialize(value));

        /// <summary>
        /// Reads the value from the file.
        /// </summary>
        internal static T Read<T>(string path) => Deserialize<T>(File.ReadAllText(path));
    }
}
