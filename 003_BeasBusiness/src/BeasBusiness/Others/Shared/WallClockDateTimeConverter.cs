using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Others.Shared
{
    // Dates cross the wire as plain wall-clocks, "2026-05-21T16:30:00".
    //
    // Writing drops any offset and keeps the wall-clock; reading gives back
    // what was written with Kind Unspecified, so no instant is reinterpreted
    // on either side.
    public class WallClockDateTimeConverter : JsonConverterFactory
    {
        /// <summary>
        /// No fractional seconds or offset; milliseconds are lost when writing.
        /// </summary>
        const string WallClockFormat = "yyyy-MM-ddTHH:mm:ss";

        public override bool CanConvert(Type typeToConvert) =>
            typeToConvert == typeof(DateTime) || typeToConvert == typeof(DateTime?);

        public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            typeToConvert == typeof(DateTime)
                ? new WallClockConverter()
                : typeToConvert == typeof(DateTime?)
                    ? new NullableWallClockConverter()
                    : null;

        static DateTime? ReadWallClock(ref Utf8JsonReader reader)
        {
            if (reader.TokenType == JsonTokenType.Null) return null;
            if (reader.TokenType != JsonTokenType.String)
                throw new JsonException($"Expected a date string, found {reader.TokenType}.");

            var text = reader.GetString();
            // An empty or whitespace string counts as null, which the non-nullable converter then
            // rejects.
            if (string.IsNullOrWhiteSpace(text)) return null;

            // A value sent with an offset anyway is converted to its UTC instant.
            var trimmed = text.Trim();
            if (CarriesOffset(trimmed))
            {
                // An offset value keeps its UTC clock time; for example
                // "2026-05-21T16:30:00+03:00" becomes 13:30.
                var offset = DateTimeOffset.Parse(trimmed, CultureInfo.InvariantCulture);
                return DateTime.SpecifyKind(offset.UtcDateTime, DateTimeKind.Unspecified);
            }

            // DateTime.Parse throws FormatException on text it cannot read; this does not return
            // null.
            var wallClock = DateTime.Parse(trimmed, CultureInfo.InvariantCulture);
            return DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified);
        }

        // A trailing designator, or an offset after the time rather than the
        // '-' separators inside the date itself ("2026-05-21", while
        // "...:00+03:00" and "...:00Z" both qualify).
        static bool CarriesOffset(string text)
        {
            if (text.EndsWith("Z", StringComparison.OrdinalIgnoreCase)) return true;
            // Searching from the time part keeps the '-' in the date from counting as an offset.
            var timeStart = Math.Max(text.IndexOf('T'), text.IndexOf(' '));
            if (timeStart < 0) return false;
            return text.IndexOf('+', timeStart) >= 0 || text.IndexOf('-', timeStart) >= 0;
        }

        static void WriteWallClock(Utf8JsonWriter writer, DateTime value) =>
            writer.WriteStringValue(value.ToString(WallClockFormat, CultureInfo.InvariantCulture));

        sealed class WallClockConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                ReadWallClock(ref reader) ?? throw new JsonException("A null or empty date is not valid for a non-nullable DateTime.");

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
                WriteWallClock(writer, value);
        }

        sealed class NullableWallClockConverter : JsonConverter<DateTime?>
        {
            public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                ReadWallClock(ref reader);

            public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
            {
                if (value is null) writer.WriteNullValue();
                else WriteWallClock(writer, value.Value);
            }
        }
    }
}
