using GalvoVan.Data;
using GalvoVan.Models.MrpScenario;

namespace GalvoVan.Others.Mrp;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// Atomic take/release across contexts and processes: one conditional UPDATE (false = lost race)
/// instead of a read-then-store swap that would lose concurrent takers.
/// The store is relational; the tracked fallback covers non-relational test providers only.
/// </summary>
internal static class MrpRunClaim
{
    internal const string StartingStatus = "starting";

    /// <returns>true when this process owns the run; false when another worker owns it.</returns>
    public static async Task<bool> TakeAsync(
        BriletroDbContext briletroContext,
        int scenarioNr,
        string observedStatus,
        CancellationToken ct)
    {
        // A null observed status is treated as empty, matching the coalescing in both the tracked
        // and the SQL predicate.
        var observed = observedStatus ?? string.Empty;

        // Test doubles without a relational store cannot append the observed-status predicate.
        if (!briletroContext.Database.IsRelational())
        {
            // Read-then-save is not atomic; concurrent takers could both succeed here.
            return await SwapTrackedAsync(briletroContext, scenarioNr,
                s => (s.CalculationStatus ?? string.Empty) == observed, StartingStatus, ct);
        }

        // A null status is coalesced to '' so it matches an empty observed status.
        var updated = await briletroContext.MrpScenarios
            .Where(s => s.Id == scenarioNr && (s.CalculationStatus ?? "") == observed)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.CalculationStatus, StartingStatus), ct);
        // Exactly one row updated means this caller won. Zero means the status changed since it
        // was observed or the scenario is missing.
        return updated == 1;
    }

    /// <summary>Restores the observed status; does nothing when ownership was already lost.</summary>
    public static async Task ReleaseAsync(BriletroDbContext briletroContext, int scenarioNr, string previousStatus)
    {
        // Release is not cancellable, so the status is still restored when the run itself was
        // cancelled.
        if (!briletroContext.Database.IsRelational())
        {
            await SwapTrackedAsync(briletroContext, scenarioNr,
                s => s.CalculationStatus == StartingStatus, previousStatus, CancellationToken.None);
            return;
        }

        // The filter on the starting status keeps this from overwriting a status that another
        // worker or the finished run has already set.
        await briletroContext.MrpScenarios
            .Where(s => s.Id == scenarioNr && s.CalculationStatus == StartingStatus)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.CalculationStatus, previousStatus), CancellationToken.None);
    }

    private static async Task<bool> SwapTrackedAsync(BriletroDbContext briletroContext, int scenarioNr,
        Func<MrpScenarioDB, bool> stillReads, string status, CancellationToken ct)
    {
        var scenario = await briletroContext.MrpScenarios.FindAsync([scenarioNr], ct);
        if (scenario == null || !stillReads(scenario))
        {
            return false;
        }

        scenario.CalculationStatus = status;
        await briletroContext.SaveChangesAsync(ct);
        return true;
    }
}
