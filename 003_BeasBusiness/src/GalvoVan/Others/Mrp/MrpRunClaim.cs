using BeasBusiness.Data;
using BeasBusiness.Models.MrpScenario;

namespace BeasBusiness.Others.Mrp;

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
        BeasDbContext beasContext,
        int scenarioNr,
        string observedStatus,
        CancellationToken ct)
    {
        // A null observed status is treated as empty, matching the coalescing in both the tracked
        // and the SQL predicate.
        var observed = observedStatus ?? string.Empty;

        // Test doubles without a relational store cannot append the observed-status predicate.
        if (!beasContext.Database.IsRelational())
        {
            // Read-then-save is not atomic; concurrent takers could both succeed here.
            return await SwapTrackedAsync(beasContext, scenarioNr,
                s => (s.CalculationStatus ?? string.Empty) == observed, StartingStatus, ct);
        }

        // A null status is coalesced to '' so it matches an empty observed status.
        var updated = await beasContext.MrpScenarios
            .Where(s => s.Id == scenarioNr && (s.CalculationStatus ?? "") == observed)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.CalculationStatus, StartingStatus), ct);
        // Exactly one row updated means this caller won. Zero means the status changed since it
        // was observed or the scenario is missing.
        return updated == 1;
    }

    /// <summary>Restores the observed status; does nothing when ownership was already lost.</summary>
    public static async Task ReleaseAsync(BeasDbContext beasContext, int scenarioNr, string previousStatus)
    {
        // Release is not cancellable, so the status is still restored when the run itself was
        // cancelled.
        if (!beasContext.Database.IsRelational())
        {
            await SwapTrackedAsync(beasContext, scenarioNr,
                s => s.CalculationStatus == StartingStatus, previousStatus, CancellationToken.None);
            return;
        }

        // The filter on the starting status keeps this from overwriting a status that another
        // worker or the finished run has already set.
        await beasContext.MrpScenarios
            .Where(s => s.Id == scenarioNr && s.CalculationStatus == StartingStatus)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.CalculationStatus, previousStatus), CancellationToken.None);
    }

    private static async Task<bool> SwapTrackedAsync(BeasDbContext beasContext, int scenarioNr,
        Func<MrpScenarioDB, bool> stillReads, string status, CancellationToken ct)
    {
        var scenario = await beasContext.MrpScenarios.FindAsync([scenarioNr], ct);
        if (scenario == null || !stillReads(scenario))
        {
            return false;
        }

        scenario.CalculationStatus = status;
        await beasContext.SaveChangesAsync(ct);
        return true;
    }
}
