/*
 * Turns a JSON value into a nullable DateTime, accepting a date string, an interval object with
 * "from" and "to" members, or null. Other token kinds are skipped and read as null. A string that
 * is blank or does not parse also gives null rather than an error. Writing emits the round-trip
 * "O" format, or a JSON null when there is no value.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Others.Shared
{
    public class FlexibleDateTimeConverter : JsonConverter<DateTime?>
    {
        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    string? dateString = reader.GetString();
                    if (string.IsNullOrWhiteSpace(dateString)) return null;
                    // TryParse uses the current culture, so the same text can parse differently,
                    // or not at all, on servers with different regional settings.
                    return DateTime.TryParse(dateString, out DateTime date) ? date : null;

                // ParseValue consumes the whole object, so the reader ends on its closing brace as
                // a converter must. A parseable "from" wins; "to" is used only when "from" is
                // missing, not a string, blank or unparseable. For example, {"from":" ","to":X}
                // returns X parsed.
                case JsonTokenType.StartObject:
                    // Objeto de intervalo: verifica se contém "from" ou "to"
                    using (var doc = JsonDocument.ParseValue(ref reader))
                    {
                        var root = doc.RootElement;
                        if (root.TryGetProperty("from", out var fromProp) && fromProp.ValueKind == JsonValueKind.String)
                        {
                            string? fromVal = fromProp.GetString();
                            if (!string.IsNullOrWhiteSpace(fromVal) && DateTime.TryParse(fromVal, out DateTime fromDate))
                                return fromDate;
                        }

                        if (root.TryGetProperty("to", out var toProp) && toProp.ValueKind == JsonValueKind.String)
                        {
                            string? toVal = toProp.GetString();
                            if (!string.IsNullOrWhiteSpace(toVal) && DateTime.TryParse(toVal, out DateTime toDate))
                                return toDate;
                        }
                    }
                    return null;

                case JsonTokenType.Null:
                    return null;

                default:
                    // Skip moves past an array's or object's contents so the next property is
                    // still read in the right place.
                    reader.Skip(); // pular valores inesperados
                    return null;
            }
        }

        /// <summary>
        /// "O" keeps fractional seconds and the Kind or offset, so the written text parses back to
        /// the same value.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            if (value.HasValue)
                writer.WriteStringValue(value.Value.ToString("O"));
            else
                writer.WriteNullValue();
        }
    }
}
