using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Re-places an open production position.
///
/// Everything is decided from the database, never from change-tracker state.
/// </summary>
internal sealed class PositionCapacityPlanner
{
    private const string CapacityPlanningSetupKey = "modul_kapa";

    private readonly BeasDbContext beasContext;
    private readonly ILogger logger;

    public PositionCapacityPlanner(BeasDbContext beasContext, ILogger logger)
    {
        this.beasContext = beasContext;
        this.logger = logger;
    }

    /// <summary>
    /// Release branch, usable by the quantity recalculation. Structural
    /// inputs only.
    /// </summary>
    public static bool ClearsScheduleOnQuantityChange(bool capacityActive, int? timeCalculate, bool closed)
        => capacityActive && timeCalculate == 1 && !closed;

    /// <summary>
    /// Sole decision function (testable). Arguments are the state BEFORE the PATCH
    /// was applied. "Capacity planning off → nothing" takes precedence over
    /// every other rule.
    /// </summary>
    public static PositionCapacityDecision Decide(
        bool capacityActive, bool startEmpty, int? timeCalculate, int? startCapacityPlanning, bool closed)
    {
        // With capacity planning off the default decision is returned, so neither release nor plan
        // runs whatever the other inputs are.
        if (!capacityActive)
            return default;

        bool hours = timeCalculate == 1;
        bool cap = startCapacityPlanning == 1;

        // Release covers an empty start date, a line without hour-based time calculation, or one
        // not marked for capacity planning; plan needs all of empty start, open line, hours and
        // capacity flag. Example: startEmpty=false, hours=true, cap=true gives no release and no
        // plan.
        return new PositionCapacityDecision(
            Release: startEmpty || !hours || !cap,
            Plan: startEmpty && !closed && hours && cap);
    }

    /// <summary>
    /// Header eligibility for the Plan branch.
    /// </summary>
    public static bool HeaderAllowsPlanning(WorkOrderDB header)
        => !header.Closed
           && header.Unvisible != 1
           && !(header.Locked && header.PlanningOrder.GetValueOrDefault() == 0)
           && header.TimeCalculate == 1
           && header.ApsStatus != 1;

    /// <summary>
    /// Setup switch, read AsNoTracking with the userless key.
    /// N disables, everything else (including no row) enables.
    /// </summary>
    public async Task<bool> IsCapacityPlanningActiveAsync(CancellationToken ct = default)
    {
        var value = (await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.VariableId.Trim() == CapacityPlanningSetupKey && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct))?.Trim();

        // A missing row or a null value compares unequal to "N", so planning counts as active;
        // only "N" in any case turns it off.
        return !string.Equals(value, "N", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Applies the decision for one position. The release runs in a transaction
    /// of its own and is committed before any new plan is attempted; the plan
    /// runs in a second transaction that is rolled back on refusal, which is
    /// then reported in the outcome.
    /// </summary>
    public async Task<PositionCapacityOutcome> ApplyAsync(int docEntry, int lineNumber, CancellationToken ct = default,
        bool replan = false)
    {
        // ExecuteDeleteAsync and explicit transactions need a relational provider, so other
        // providers do nothing here.
        if (!beasContext.Database.IsRelational())
            return PositionCapacityOutcome.None;

        var effective = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .Select(p => new { p.StartDate, p.Closed, p.StartCapacityPlanning })
            .FirstOrDefaultAsync(ct);

        var header = await beasContext.WorkOrders
            .AsNoTracking()
            .FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);

        // A missing position or header yields no outcome rather than an error.
        if (effective is null || header is null)
            return PositionCapacityOutcome.None;

        bool capacityActive = await IsCapacityPlanningActiveAsync(ct);
        // On a whole-header replan the position is treated as if its start date
        // were empty, which is exactly how a just-created position behaves.
        var decision = Decide(capacityActive, replan || effective.StartDate is null, header.TimeCalculate,
            effective.StartCapacityPlanning, effective.Closed);

        if (decision.Nothing)
            return PositionCapacityOutcome.None;

        // The release is committed on its own, so it stays in place whatever
        // happens to the plan afterwards — including a refusal.
        if (decision.Release)
        {
            // Committing here keeps the deletes even when the later plan is refused and rolled
            // back.
            await using (var releaseTx = await beasContext.Database.BeginTransactionAsync(ct))
            {
                await ReleaseAsync(docEntry, lineNumber, ct);
                await releaseTx.CommitAsync(ct);
            }
        }

        // Header rules are checked only after the release, so a header that blocks planning still
        // leaves the line released.
        if (!decision.Plan || !HeaderAllowsPlanning(header))
            return new PositionCapacityOutcome(decision.Release, false, DispatchRefusal.None, null);

        var runner = new DispatchRunner(
            beasContext,
            new DispatchPlanReader(beasContext),
            new ResourceCalendarReader(beasContext),
            logger);

        // On refusal the dispatch is rolled back while the prior release
        // stays committed.
        await using var tx = await beasContext.Database.BeginTransactionAsync(ct);
        var result = await runner.RunPositionAsync(docEntry, lineNumber, header.PriorityId, ct);

        if (!result.Scheduled)
        {
            // The rollback leaves the release committed; clearing the tracker drops entities the
            // runner loaded or changed so later work on this context starts from the database.
            await tx.RollbackAsync(ct);
            beasContext.ChangeTracker.Clear();
            logger.LogWarning(
                "Work order position {DocEntry}/{LineNumber} was released but not scheduled again: {Refusal} ({Detail})",
                docEntry, lineNumber, result.Refusal, result.RefusalDetail);
            // Release is reported from the decision, so a refusal may still say the line was
            // released.
            return new PositionCapacityOutcome(decision.Release, false, result.Refusal, result.RefusalDetail);
        }

        await tx.CommitAsync(ct);
        logger.LogInformation(
            "Work order position {DocEntry}/{LineNumber} scheduled again: {Positions} position(s), {Operations} operation(s)",
            docEntry, lineNumber, result.PositionsScheduled, result.OperationsScheduled);
        return new PositionCapacityOutcome(decision.Release, true, DispatchRefusal.None, null);
    }

    private async Task ReleaseAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        // These are bulk deletes that bypass the change tracker; they are atomic only inside the
        // surrounding release transaction.
        await beasContext.ResourceAllocations
            .Where(r => r.DocumentId == docEntry && r.DocumentPositionId == lineNumber)
            .ExecuteDeleteAsync(ct);

        await beasContext.WorkOrderPools
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .ExecuteDeleteAsync(ct);

        await beasContext.WorkOrderPlannings
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .ExecuteDeleteAsync(ct);

        await beasContext.WorkOrderPlanningLinks
            .Where(l => l.DocEntry == docEntry && l.LineNumber == lineNumber)
            .ExecuteDeleteAsync(ct);
    }
}
