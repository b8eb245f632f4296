using BeasBusiness.Models.Analytics;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Others.Telemetry;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Turns daily analytics rows into OTLP log points, one per metric per day, all dated at UTC
/// midnight of that day.
/// </summary>
public static class DailyAnalyticsOtlpPayload
{
    /// <summary>OTLP data point type for a value that cannot be summed.</summary>
    private const string GaugeKind = "gauge";

    /// <summary>
    /// Builds an OTLP log export with the totals of each day and, where one is known, the
    /// per-view, per-entity and per-client breakdown of that day.
    /// </summary>
    public static string Build(
        TelemetryTenant tenant,
        IReadOnlyList<DailyAnalyticsDto> records,
        IReadOnlyDictionary<DateTime, DailyUsageBreakdown> breakdowns)
    {
        var labels = tenant.Labels(AppVersion.Current);
        var export = new OtlpLogExport();

        foreach (var record in records)
        {
            // The row covers the whole day, so the point belongs to the day it is dated with.
            var day = DateTime.SpecifyKind(record.Date.Date, DateTimeKind.Utc);

            AddDailyTotals(export, labels, record, day);
            // The lookup uses the date with the time stripped off, so a breakdown keyed by that
            // midnight matches its row. A day with no breakdown emits totals only.
            if (breakdowns.TryGetValue(record.Date.Date, out var breakdown))
            {
                AddBreakdown(export, labels, breakdown, day);
            }
        }

        return export.ToJson();
    }

    private static void AddDailyTotals(
        OtlpLogExport export,
        Dictionary<string, string> labels,
        DailyAnalyticsDto record,
        DateTime day)
    {
        // Distinct users and averages are marked as gauges so that range queries do not add them
        // up across days.
        export.Add("active_users", record.UniqueUsers, AsGauge(labels), day);
        export.Add("session_minutes", (double)record.AvgSessionDurationMinutes, AsGauge(labels), day);
        export.Add("logins", record.TotalLogins, labels, day);
        export.Add("page_views", record.TotalPageViews, labels, day);
        export.Add("api_calls", record.TotalApiCalls, labels, day);

        // All three change kinds share one event name and are told apart by the operation label.
        export.Add("record_changes", record.TotalCreates, TelemetryLabelValues.WithLabels(labels, ("operation", "create")), day);
        export.Add("record_changes", record.TotalUpdates, TelemetryLabelValues.WithLabels(labels, ("operation", "update")), day);
        export.Add("record_changes", record.TotalDeletes, TelemetryLabelValues.WithLabels(labels, ("operation", "delete")), day);
    }

    private static void AddBreakdown(
        OtlpLogExport export,
        Dictionary<string, string> labels,
        DailyUsageBreakdown breakdown,
        DateTime day)
    {
        // The same view can appear under more than one page_path; it is one view, so its counts
        // are merged before they leave.
        foreach (var (view, count) in SumBy(
             breakdown.PageViews.Select(pageView => (
                 View: TelemetryLabelValues.View(pageView.Route, pageView.PagePath),
                 pageView.Count))))
        {
            export.Add("page_views_by_view", count, TelemetryLabelValues.WithLabels(labels, ("view", view)), day);
        }

        // Entity and operation are bounded before grouping, so raw values that map to the same
        // label merge into one point. For example, two rows of 3 and 4 give one point of 7.
        foreach (var ((entity, operation), count) in SumBy(
             breakdown.ApiCalls.Select(apiCall => (
                 Key: (
                     Entity: TelemetryLabelValues.Entity(apiCall.EntityName),
                     Operation: TelemetryLabelValues.Bounded(apiCall.Operation)),
                 apiCall.Count))))
        {
            export.Add("api_calls_by_entity", count, TelemetryLabelValues.WithLabels(
                labels,
                ("entity", entity),
                ("operation", operation)), day);
        }

        // The same API calls are counted again grouped by client and browser. The totals of this
        // series equal those of the entity series.
        foreach (var ((source, browser), count) in SumBy(
             breakdown.ApiCalls.Select(apiCall => (
                 Key: (
                     Client: TelemetryLabelValues.ClientSource(apiCall.Source),
                     Browser: TelemetryLabelValues.Browser(apiCall.UserAgent)),
                 apiCall.Count))))
        {
            export.Add("api_calls_by_client", count, TelemetryLabelValues.WithLabels(
                labels,
                ("client", source),
                ("browser", browser)), day);
        }
    }

    /// <summary>
    /// The key compares by value, tuple keys included, and the output keeps first-seen order.
    /// </summary>
    private static IEnumerable<(TKey Key, int Count)> SumBy<TKey>(IEnumerable<(TKey Key, int Count)> counts) =>
        counts
            .GroupBy(entry => entry.Key)
            .Select(group => (group.Key, group.Sum(entry => entry.Count)));

    /// <summary>
    /// Gauges are values that cannot be summed over a range — a count of distinct people, an
    /// average.
    /// </summary>
    private static Dictionary<string, string> AsGauge(IReadOnlyDictionary<string, string> labels) =>
        TelemetryLabelValues.WithLabels(labels, ("event.kind", GaugeKind));
}
