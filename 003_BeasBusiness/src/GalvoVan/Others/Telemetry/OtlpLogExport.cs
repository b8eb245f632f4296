/*
 * Collects wide events as OTLP log records and turns them into one ExportLogsServiceRequest JSON
 * string. Add appends a record whose attributes are the prefixed event name, the numeric value and
 * the caller's labels. ToJson places all records under a single resource tagged with the service
 * name and this build's version.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// Builds one OTLP/JSON <c>ExportLogsServiceRequest</c> containing a single log
/// record per wide event.
/// </summary>
public sealed class OtlpLogExport
{
    public const string ServiceName = "beasweb";

    private const string EventPrefix = "beasweb.";
    /// <summary>
    /// 9 is the lowest INFO level on the OTLP severity scale.
    /// </summary>
    private const int InformationSeverity = 9;

    private readonly JsonArray logRecords = new();
    /// <summary>
    /// Taken once when the instance is created, so every record in one export shares this observed
    /// time.
    /// </summary>
    private readonly string observedAt = ToUnixNanoseconds(DateTime.UtcNow);

    public int Count => logRecords.Count;

    public void Add(string eventName, double value, IReadOnlyDictionary<string, string> labels, DateTime occurredAtUtc)
    {
        var eventValue = EventPrefix + eventName;

        var attributes = new JsonArray(
            StringAttribute("event.name", eventValue),
            new JsonObject { ["key"] = "value", ["value"] = new JsonObject { ["doubleValue"] = value } });

        // Labels are appended after the two fixed attributes, so a label named event.name or value
        // adds a second entry instead of replacing one.
        foreach (var label in labels)
            attributes.Add(StringAttribute(label.Key, label.Value));

        logRecords.Add(new JsonObject
        {
            ["timeUnixNano"]         = ToUnixNanoseconds(occurredAtUtc),
            ["observedTimeUnixNano"] = observedAt,
            ["severityNumber"]       = InformationSeverity,
            ["severityText"]         = "Information",
            ["body"]                 = new JsonObject { ["stringValue"] = eventValue },
            ["attributes"]           = attributes
        });
    }

    public string ToJson()
    {
        var payload = new JsonObject
        {
            ["resourceLogs"] = new JsonArray(new JsonObject
            {
                ["resource"] = new JsonObject
                {
                    ["attributes"] = new JsonArray(
                        StringAttribute("service.name", ServiceName),
                        StringAttribute("service.version", Shared.AppVersion.Current))
                },
                ["scopeLogs"] = new JsonArray(new JsonObject
                {
                    ["scope"]      = new JsonObject { ["name"] = "BeasWeb.Analytics" },
                    ["logRecords"] = logRecords
                })
            })
        };

        return payload.ToJsonString();
    }

    private static JsonObject StringAttribute(string key, string value) => new()
    {
        ["key"]   = key,
        ["value"] = new JsonObject { ["stringValue"] = value }
    };

    /// <summary>
    /// Ticks count 100 ns units, so one second after the epoch is 10,000,000 ticks and the string
    /// 1000000000; OTLP/JSON carries these 64-bit times as strings.
    /// </summary>
    private static string ToUnixNanoseconds(DateTime utc) =>
        ((utc.Ticks - DateTime.UnixEpoch.Ticks) * 100).ToString(CultureInfo.InvariantCulture);
}
