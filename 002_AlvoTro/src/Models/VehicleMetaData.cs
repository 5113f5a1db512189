/*
 * Maps a JSON vehicle record with lower-case keys onto these properties; an absent key leaves its
 * empty string or empty array default in place.
 */
using System.Text.Json.Serialization;

namespace AlvoTro.Models
{
    public class VehicleMetaData
    {
        [JsonPropertyName("code")]
        public string Code { get; set; } = "";

        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; } = "";

        [JsonPropertyName("model")]
        public string Model { get; set; } = "";

        [JsonPropertyName("filename")]
        public string Filename { get; set; } = "";

        [JsonPropertyName("keybinds")]
        public string[] Keybinds { get; set; } = [];
    }
}
