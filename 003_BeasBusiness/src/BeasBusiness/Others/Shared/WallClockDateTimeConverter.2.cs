using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Others.Shared;

/// <summary>
/// Reads and writes <see cref="DateTime"/> and <see cref="Nullable{DateTime}"/> as local
/// "wall-clock" time. Output uses the seconds-precision format
/// (<c>yyyy-MM-ddTHH:mm:ss</c>): no "Z", no "+0X:00", no milliseconds.
/// <para>
/// An incoming value carrying an explicit offset (or a "Z" suffix) is converted to UTC
/// and the offset is then dropped; a value without an offset passes through unchanged.
/// </para>
/// </summary>
public class WallClockDateTimeConverter : JsonConverterFactory
{
    /// <summary>Seconds precision, wall clock, no offset or fraction.</summary>
    private const string WallClockFormat = "yyyy-MM-ddTHH:mm:ss";

    /// <summary>
    /// Registering the factory covers both DateTime and DateTime? properties.
    /// </summary>
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert == typeof(DateTime) || typeToConvert == typeof(DateTime?);

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        if (typeToConvert == typeof(DateTime)) return new WallClockConverter();
        if (typeToConvert == typeof(DateTime?)) return new NullableWallClockConverter();
        return null;
    }

    /// <summary>
    /// Reads an incoming JSON value as local wall-clock time. An offset- or "Z"-carrying
    /// value is converted to UTC and then dropped (never the reverse); a wall-clock value
    /// passes through untouched.
    /// </summary>
    private static DateTime? ReadWallClock(ref Utf8JsonReader reader)
    {
        // A JSON null is only accepted here; WallClockConverter rejects it for non-nullable
        // targets.
        if (reader.TokenType == JsonTokenType.Null) return null;
        if (reader.TokenType != JsonTokenType.String)
        {
            // Numbers and other tokens are rejected, unlike the lenient FlexibleDateTimeConverter.
            throw new JsonException($"Expected a date string, found {reader.TokenType}.");
        }

        var text = reader.GetString();
        // Empty or whitespace strings count as null.
        if (string.IsNullOrWhiteSpace(text)) return null;

        var trimmed = text.Trim();

        if (CarriesOffset(trimmed))
        {
            // Explicit instant (a bare "Z" is an offset too, taken at UTC): convert to
            // UTC and drop the offset, never the reverse.
            var offset = DateTimeOffset.Parse(trimmed, CultureInfo.InvariantCulture);
            // Example: "2024-05-01T10:00:00+02:00" becomes 08:00 with Unspecified kind.
            return DateTime.SpecifyKind(offset.UtcDateTime, DateTimeKind.Unspecified);
        }

        // Wall-clock source: no offset to convert away, so this never shifts a stored
        // time; parsed with the invariant culture and marked DateTimeKind.Unspecified.
        var wallClock = DateTime.Parse(trimmed, CultureInfo.InvariantCulture);
        return DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified);
    }

    /// <summary>True when the literal value carries an explicit offset: a "Z" suffix, or
    /// a "+HH:MM"/"-HH:MM" tail after the time part.</summary>
    private static bool CarriesOffset(string text)
    {
        // Any trailing 'Z' or 'z' counts as UTC.
        if (text.EndsWith("Z", StringComparison.OrdinalIgnoreCase)) return true;

        // Searching only after the time separator keeps the '-' between date parts from counting
        // as an offset.
        var timeStart = Math.Max(text.IndexOf('T'), text.IndexOf(' '));
        // A date-only value such as "2024-05-01" has no time part, so any '-' in it is never read
        // as an offset.
        if (timeStart < 0) return false;

        return text.IndexOf('+', timeStart) >= 0 || text.IndexOf('-', timeStart) >= 0;
    }

    private static void WriteWallClock(Utf8JsonWriter writer, DateTime value)
    {
        // Fractional seconds are dropped and the Kind is ignored, so a UTC value is written
        // without any marker.
        writer.WriteStringValue(value.ToString(WallClockFormat, CultureInfo.InvariantCulture));
    }

    private sealed class WallClockConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return ReadWallClock(ref reader)
                   ?? throw new JsonException("A null or empty date is not valid for a non-nullable DateTime.");
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            WriteWallClock(writer, value);
        }
    }

    private sealed class NullableWallClockConverter : JsonConverter<DateTime?>
    {
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return ReadWallClock(ref reader);
        }

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value.HasValue) WriteWallClock(writer, value.Value);
            else writer.WriteNullValue();
        }
    }
}
