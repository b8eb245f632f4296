using BeasBusiness.Models.ErrorLog;

namespace BeasBusiness.Others.Telemetry;

using System;
using System.Collections.Generic;

/// <summary>
/// Emits one OTLP point per logged error, labelled by tenant, request and failure details.
/// </summary>
public static class ErrorLogOtlpPayload
{
    /// <summary>
    /// An error is a count of one per occurrence rather than a running total, so a range chart
    /// over `event.name=errors` sums occurrences and a group by `error.fingerprint` shows which
    /// failures are who's-hitting-what. An error without a recorded version is labelled "unknown".
    /// </summary>
    public static string Build(TelemetryTenant tenant, IReadOnlyList<ErrorLogDto> errors)
    {
        var export = new OtlpLogExport();

        foreach (var error in errors)
        {
            export.Add("errors", 1, LabelsOf(tenant, error), OccurredAtUtc(error));
        }

        return export.ToJson();
    }

    private static Dictionary<string, string> LabelsOf(TelemetryTenant tenant, ErrorLogDto error)
    {
        // A blank or whitespace version falls back to "unknown", so every error keeps a version
        // label.
        var version = string.IsNullOrWhiteSpace(error.Version) ? "unknown" : error.Version!;

        // correlation.id is unique per error, which lets an occurrence be traced back to its log
        // row.
        return TelemetryLabelValues.WithLabels(
            tenant.Labels(version),
            ("severity", TelemetryLabelValues.Bounded(error.Severity)),
            ("http.status_code", error.StatusCode.ToString()),
            ("http.method", TelemetryLabelValues.Bounded(error.Method)),
            ("endpoint", TelemetryLabelValues.ApiEndpoint(error.Path)),
            ("exception.type", TelemetryLabelValues.Bounded(error.ExceptionType)),
            ("error.code", TelemetryLabelValues.Bounded(error.ErrorCode)),
            ("error.fingerprint", TelemetryLabelValues.Fingerprint(error.ExceptionType, error.StackTrace)),
            ("correlation.id", error.Id.ToString()));
    }

    /// <summary>
    /// Captured in local time (DateTime.Now), so it is marked local before it is converted to UTC.
    /// </summary>
    private static DateTime OccurredAtUtc(ErrorLogDto error) =>
        DateTime.SpecifyKind(error.CreatedAt ?? DateTime.Now, DateTimeKind.Local).ToUniversalTime();
}
