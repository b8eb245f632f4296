/*
 * Reads nullable DateTime JSON leniently: a parseable date string, or an object whose "from"
 * string is tried before its "to" string; anything else yields null rather than an error. Writes
 * values in round-trip "O" format or JSON null.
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
                var s = reader.GetString();
                if (string.IsNullOrWhiteSpace(s)) return null;
                // If it parses as a DateTime:
                if (DateTime.TryParse(s, out var dt)) return dt;
                break;

            case JsonTokenType.StartObject:
                // ParseValue consumes the whole object, leaving the reader past its end as a
                // converter must, even when neither property parses.
                using (var doc = JsonDocument.ParseValue(ref reader))
                {
                    var root = doc.RootElement;

                    // prefer "from" then "to"
                    if (root.TryGetProperty("from", out var fromProp) && fromProp.ValueKind == JsonValueKind.String)
                    {
                        var fromStr = fromProp.GetString();
                        if (!string.IsNullOrWhiteSpace(fromStr) && DateTime.TryParse(fromStr, out var fromDt))
                            return fromDt;
                    }
                    if (root.TryGetProperty("to", out var toProp) && toProp.ValueKind == JsonValueKind.String)
                    {
                        var toStr = toProp.GetString();
                        if (!string.IsNullOrWhiteSpace(toStr) && DateTime.TryParse(toStr, out var toDt))
                            return toDt;
                    }
                }
                break;

            case JsonTokenType.Null:
                return null;

            default:
                // Skip moves the reader past arrays, numbers or booleans so deserialization can
                // continue.
                reader.Skip();
                break;
        }

        return null;
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        // The "O" format keeps fractional seconds and any offset, so values round-trip.
        if (value.HasValue) writer.WriteStringValue(value.Value.ToString("O"));
        else writer.WriteNullValue();
    }
}
}
