using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeasBusiness.Others.Telemetry;

/// <summary>
/// Builds an installation snapshot: one installation point plus one component_version point per
/// component, all sharing the same run ID and timestamp.
/// </summary>
public static class InstallationOtlpPayload
{
    /// <summary>OTLP data point type for a value that stands on its own.</summary>
    private const string SnapshotKind = "snapshot";

    /// <summary>
    /// One snapshot of the installation with a component_version point per watched component.
    /// The run ID makes each pass distinguishable.
    /// </summary>
    /// <param name="runStartedUtc">
    /// Taken once by the caller and passed in, so this stays pure — no clock reads and no hidden
    /// state, which keeps a run from straddling two IDs.
    /// </param>
    public static string Build(
        TelemetryTenant tenant,
        InstallationVersions versions,
        DateTime runStartedUtc)
    {
        var identity = tenant.IdentityLabels();
        // With tenant.hash "ab12" and a start of 14:30:05 UTC, the run ID has the form
        // "ab12-yyyyMMddT143005Z". Two runs in the same second get the same ID.
        var runId = $"{identity["tenant.hash"]}-{runStartedUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)}";

        var snapshot = TelemetryLabelValues.WithLabels(
            identity,
            ("event.kind", SnapshotKind),
            ("run.id", runId));

        var export = new OtlpLogExport();
        // This point lets a snapshot be counted even when the component list is empty.
        export.Add("installation", 1, snapshot, runStartedUtc);

        foreach (var (component, version) in versions.ByComponent())
        {
            export.Add(
                "component_version",
                1,
                TelemetryLabelValues.WithLabels(snapshot, ("component", component), ("version", version)),
                runStartedUtc);
        }

        return export.ToJson();
    }
}

/// <summary>
/// The version of each software layer reported in an installation snapshot.
/// </summary>
public sealed record InstallationVersions(
    string BeasWeb,
    string SapBusinessOne,
    string Beas,
    string Database)
{
    /// <summary>
    /// The component name goes in the value, not the label name.
    /// </summary>
    public IEnumerable<(string Component, string Version)> ByComponent()
    {
        // Component names are fixed constants, and only the versions are bounded because they are
        // the free text.
        yield return ("beasweb", TelemetryLabelValues.Bounded(BeasWeb));
        yield return ("sap_b1", TelemetryLabelValues.Bounded(SapBusinessOne));
        yield return ("beas", TelemetryLabelValues.Bounded(Beas));
        yield return ("database", TelemetryLabelValues.Bounded(Database));
    }
}
