/*
 * Converts Scoro duration strings to and from TimeSpanMinutes.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// Scoro's durations, "HH:MM:SS" (hours may pass 24), in whole minutes.
/// </summary>
public class DurationJsonConverter : JsonConverter<TimeSpanMinutes>
{
    public override TimeSpanMinutes Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Each colon-separated part is parsed as an integer and seconds are optional, so "25:30"
        // and "25:30:00" both give 25 hours 30 minutes.
        var parts = reader.GetString()!.Split(':').Select(a => int.Parse(a, CultureInfo.InvariantCulture)).ToArray();
        return (TimeSpanMinutes)new TimeSpan(parts[0], parts[1], parts.Length > 2 ? parts[2] : 0);
    }

    /// <summary>
    /// Splits total minutes into hours and minutes, with seconds always zero: 90 gives "01:30:00"
    /// and 1500 gives "25:00:00".
    /// </summary>
    public override void Write(Utf8JsonWriter writer, TimeSpanMinutes value, JsonSerializerOptions options)
        => writer.WriteStringValue($"{value.Minutes / 60:00}:{value.Minutes % 60:00}:00");
}
