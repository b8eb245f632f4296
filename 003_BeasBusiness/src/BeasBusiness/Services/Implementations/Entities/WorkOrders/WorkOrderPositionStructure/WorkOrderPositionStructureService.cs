using System.Net.Http;
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Others;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionStructure;

/// <summary>
/// Checks and runs the structure refresh of a work order position: its BOM and
/// routing are rebuilt from the current item structure, natively where the
/// positions repository can do it and otherwise through the legacy service.
/// </summary>
public class WorkOrderPositionStructureService(
    BeasDbContext beasContext,
    ILegacyApiClient legacyApiClient,
    ILogger<WorkOrderPositionStructureService> logger,
    IWorkOrderPositionsRepository? positions = null) : IWorkOrderPositionStructureRepository
{
    /// <summary>com.setup variable holding the company default behaviour.</summary>
    private const string BehaviourSetting = "worefreshbehavior";

    /// <summary>
    /// Used when the behaviour setting is empty or whitespace; also the effective behaviour for a
    /// Refresh when no documents exist.
    /// </summary>
    private const string DefaultBehaviour = "NoDoc";

    /// <summary>
    /// Case-insensitive set of the configured behaviours Beas understands.
    /// Anything else is rejected instead of being treated as the default.
    /// </summary>
    private static readonly IReadOnlySet<string> KnownBehaviours =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Disabled", "NoDoc", "Add", "Refresh", "ForceRefresh" };

    /// <summary>
    /// com.setup setting choosing what a Refresh rebuilds: "A" BOM and routing,
    /// "B" BOM only, "R" routing only.
    /// </summary>
    private const string TypeSetting = "worefreshtype";

    /// <summary>Read when the refresh type is unset: "J" refreshes the BOM only.</summary>
    private const string LegacyRoutingOverwriteSetting = "auftr_apl_overwrite";

    /// <summary>com.setup flag: remove BOM rows no longer on the item BOM ("J").</summary>
    private const string DeleteBomSetting = "worefreshdeletebom";

    /// <summary>com.setup flag: remove routing rows no longer in the routing ("J").</summary>
    private const string DeleteRoutingSetting = "worefreshdeleteop";

    /// <summary>Reservation BaseType of a production order.</summary>
    private const string ReservationWorkOrderBaseType = "wo";

    /// <summary>
    /// The precheck, completed with whether the refresh only appends rows and,
    /// when the default refresh cannot skip protected sub-assemblies natively,
    /// with the full scope the legacy refresh will touch.
    /// </summary>
    public async Task<WorkOrderPositionRefreshCheckDto> CanRefreshAsync(
        int docEntry, int lineNumber, CancellationToken ct = default)
    {
        var result = await CheckAsync(docEntry, lineNumber, ct);

        // Add and ForceRefresh never delete rows. AppendsOnly is true only when the native path
        // accepts this exact scope (WhyNotNativeAsync returns null).
        if (result.CanRefresh && positions != null && OnlyAppends(result.EffectiveBehaviour))
            result.AppendsOnly = await positions.WhyNotNativeAsync(docEntry, lineNumber, result, ct) == null;

        // RefreshAsync sends a default refresh with skipped sub-assemblies to MergeStructureAsync
        // under the widened Refresh scope. The precheck asks the same question, so its answer
        // matches what the refresh will do.
        var goesToLegacy = result.CanRefresh && result.SkippedLineNumbers.Count > 0
            && string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase);
        if (goesToLegacy)
        {
            goesToLegacy = positions == null
                || await positions.WhyNotNativeAsync(docEntry, lineNumber, FullRefreshScope(result), ct) != null;
        }

        // The legacy refresh cannot skip protected sub-assemblies, so the reported scope becomes
        // the whole subtree and the skipped list is cleared.
        if (goesToLegacy)
        {
            result.AffectedLineNumbers = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);
            result.SkippedLineNumbers = [];
        }

        return result;
    }

    private static bool OnlyAppends(string behaviour) =>
        string.Equals(behaviour, "Add", StringComparison.OrdinalIgnoreCase)
        || string.Equals(behaviour, "ForceRefresh", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// What Beas would do with the position, from the company defaults and the
    /// position's current facts. Read-only.
    /// </summary>
    private async Task<WorkOrderPositionRefreshCheckDto> CheckAsync(
        int docEntry, int lineNumber, CancellationToken ct)
    {
        var position = await (
            from p in beasContext.WorkOrdersPositions.AsNoTracking()
            where p.DocEntry == docEntry && p.LineNumber == lineNumber
            select new PositionFacts(p.Closed, p.CanModifyWo, p.QuantityMade)).FirstOrDefaultAsync(ct)
            ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", [docEntry, lineNumber]);

        // A null or whitespace value falls back to NoDoc. Any other unknown spelling is kept as it
        // is so that the check below can block it.
        var configured = (await ReadCompanySetupAsync(BehaviourSetting, ct))?.Trim();
        configured = string.IsNullOrWhiteSpace(configured) ? DefaultBehaviour : configured;
        // The stored spelling may differ in case, so the configured value is
        // normalised to the canonical name.
        var known = KnownBehaviours.FirstOrDefault(h => string.Equals(h, configured, StringComparison.OrdinalIgnoreCase));
        configured = known ?? configured;

        var affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

        var result = new WorkOrderPositionRefreshCheckDto
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            ConfiguredBehaviour = configured,
            EffectiveBehaviour = configured,
            AffectedLineNumbers = affected
        };

        if (!KnownBehaviours.Contains(configured))
            return Blocked(result, WorkOrderPositionRefreshBlocker.UnknownBehaviour);

        if (string.Equals(configured, "Disabled", StringComparison.OrdinalIgnoreCase))
            return Blocked(result, WorkOrderPositionRefreshBlocker.Disabled);

        // The order-level blockers run before the position-level ones, so when several apply the
        // order's blocker is the one reported.
        if (await IsCollectiveOrderAsync(docEntry, ct))
            return Blocked(result, WorkOrderPositionRefreshBlocker.CollectiveOrder);

        if (await IsApsPlannedAsync(docEntry, ct))
            return Blocked(result, WorkOrderPositionRefreshBlocker.ApsPlanned);

        if (position.Closed)
            return Blocked(result, WorkOrderPositionRefreshBlocker.PositionClosed);

        if (position.CanModifyWo != 1)
            return Blocked(result, WorkOrderPositionRefreshBlocker.ChangesNotAllowed);

        // This check covers the position's own line only. Reported quantities on sub-assemblies
        // are checked further down, once the effective behaviour is known.
        if (position.QuantityMade is not null and not 0)
            return Blocked(result, WorkOrderPositionRefreshBlocker.QuantityReported);

        // The documents check runs over the whole affected subtree, including sub-assemblies that
        // are later skipped as protected.
        var documentsExist = await DocumentsExistAsync(docEntry, affected, ct);
        result.DocumentsExist = documentsExist;

        // Without documents a Refresh runs as the default refresh.
        if ((string.Equals(configured, DefaultBehaviour, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(configured, "Refresh", StringComparison.OrdinalIgnoreCase))
            && !result.DocumentsExist)
        {
            result.EffectiveBehaviour = DefaultBehaviour;
        }

        // A configured NoDoc or Refresh with documents lands here, so both are blocked. Add and
        // ForceRefresh go on even when documents exist.
        if (string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase) && result.DocumentsExist)
            return Blocked(result, WorkOrderPositionRefreshBlocker.DocumentsExist);

        // For NoDoc this query is skipped: any reported quantity in the subtree already counts as
        // a document, so the order would have been blocked above.
        var reportedQuantity = !string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase)
            && await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.DocEntry == docEntry && affected.Contains(p.LineNumber)
                    && p.QuantityMade != null && p.QuantityMade != 0)
                .AnyAsync(ct);

        if (reportedQuantity)
            return Blocked(result, WorkOrderPositionRefreshBlocker.QuantityReported);

        await ApplyScopeAsync(result, ct);

        // The protection walk runs only on allowed requests. It removes protected lines from the
        // affected set and moves them to SkippedLineNumbers.
        var protectedAffected = await CollectProtectedSubAssembliesAsync(docEntry, lineNumber, ct);
        if (protectedAffected.Count > 0)
        {
            result.SkippedLineNumbers = protectedAffected;
            result.AffectedLineNumbers = [.. affected.Where(l => !protectedAffected.Contains(l))];
        }

        result.CanRefresh = true;
        result.Blocker = WorkOrderPositionRefreshBlocker.None;
        return result;
    }

    /// <summary>The position's own line plus every sub-assembly nested below it.</summary>
    private async Task<List<int>> CollectPositionAndSubassembliesAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        var positions = await (
            from p in beasContext.WorkOrdersPositions.AsNoTracking()
            where p.DocEntry == docEntry
            select new { p.LineNumber, p.ParentLineNumber })
            .ToListAsync(ct);

        // Index the children up front so the walk below stays linear.
        var childrenByParent = positions
            .Where(p => p.ParentLineNumber.HasValue)
            .GroupBy(p => p.ParentLineNumber!.Value)
            .ToDictionary(g => g.Key, g => g.Select(p => p.LineNumber).ToList());

        var affected = new List<int>();
        var visited = new HashSet<int>();
        // The visited set makes the walk end even if the parent links form a cycle, and it keeps
        // duplicate lines out of the result.
        var queue = new Queue<int>(new[] { lineNumber });

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if(!visited.Add(current)) continue;

            affected.Add(current);
            if (childrenByParent.TryGetValue(current, out var children))
                foreach (var child in children)
                    queue.Enqueue(child);
        }

        return affected;
    }

    /// <summary>
    /// A sub-assembly that is closed, blocked or already carries bookings does
    /// not take the refresh with it — it stays where it is and the affected
    /// scope shrinks to the rest, like the Desktop does — but the whole subtree
    /// below it stays out of scope: a structure refresh never builds on a
    /// protected assembly, so its children stay untouched either way.
    /// </summary>
    private async Task<List<int>> CollectProtectedSubAssembliesAsync(
        int docEntry, int lineNumber, CancellationToken ct)
    {
        // Unlike the collector above, this method scans all positions for every dequeued node,
        // which makes it quadratic in the number of positions.
        var positions = await (
            from p in beasContext.WorkOrdersPositions.AsNoTracking()
            where p.DocEntry == docEntry
            select new { p.LineNumber, p.ParentLineNumber, p.Closed, p.CanModifyWo })
            .ToListAsync(ct);

        var protectedAffected = new List<int>();
        var queue = new Queue<(int LineNumber, bool InsideProtected)>();
        queue.Enqueue((lineNumber, false));
        var visited = new HashSet<int>();

        // The position itself must already have been allowed — only its
        // sub-assemblies are checked further down.
        while (queue.Count > 0)
        {
            var (current, insideProtected) = queue.Dequeue();
            if (!visited.Add(current))
                continue;

            foreach (var child in positions.Where(p => p.ParentLineNumber == current))
            {
                // A null CanModifyWo does not protect a child. Only an explicit value other than 1
                // does. The position itself is treated differently: for it, null blocks the
                // refresh.
                var isProtected = insideProtected || child.Closed
                    || (child.CanModifyWo.HasValue && child.CanModifyWo.Value != 1);

                if (isProtected)
                    protectedAffected.Add(child.LineNumber);

                // InsideProtected is handed down the tree, so every descendant of a protected
                // child is skipped as well, whatever its own state.
                queue.Enqueue((child.LineNumber, isProtected));
            }
        }

        return protectedAffected;
    }

    /// <summary>Does any position in the affected scope already carry documents?</summary>
    private async Task<bool> DocumentsExistAsync(int docEntry, List<int> affected, CancellationToken ct)
    {
        // A "J" print flag on the order header counts as a document for every position of that
        // order.
        if (await(
            from o in beasContext.WorkOrders.AsNoTracking()
            where o.DocEntry == docEntry && o.PrintFlag == "J"
            select o.PrintFlag).AnyAsync(ct))
            return true;

        if (await(
            from p in beasContext.WorkOrdersPositions.AsNoTracking()
            where p.DocEntry == docEntry && affected.Contains(p.LineNumber) && p.PrintFlag == "J"
            select p.PrintFlag).AnyAsync(ct))
            return true;

        // Order-side documents (commitments, transfers, requests) are tied to a
        // position by the position number (wo_pos_id).
        if (await beasContext.TransferRequestLines.AsNoTracking()
            .Where(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value))
            .AnyAsync(ct))
            return true;

        // Reservations are linked to a work order through BaseType "wo" and the position line held
        // in BaseLineNum.
        if (await beasContext.Reservations.AsNoTracking()
            .Where(x => x.BaseType == ReservationWorkOrderBaseType && x.BaseDocEntry == docEntry
                && x.BaseLineNum != null && affected.Contains(x.BaseLineNum.Value))
            .AnyAsync(ct))
            return true;

        if (await beasContext.StockTransferLines.AsNoTracking()
            .Where(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value))
            .AnyAsync(ct))
            return true;

        if (await beasContext.PurchaseOrderLines.AsNoTracking()
            .Where(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value))
            .AnyAsync(ct))
            return true;

        if (await beasContext.PurchaseInvoiceLines.AsNoTracking()
            .Where(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value))
            .AnyAsync(ct))
            return true;

        // QC orders link to the position through their production document and position.
        if (await beasContext.QcOrders.AsNoTracking()
            .Where(x => x.ProductionDocEntry == docEntry && x.ProductionPositionId != null
                && affected.Contains(x.ProductionPositionId.Value))
            .AnyAsync(ct))
            return true;

        if (await beasContext.WorkOrderTimeReceipts.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber))
            .AnyAsync(ct))
            return true;

        if (await beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)
                && x.BookedQuantity != null && x.BookedQuantity != 0)
            .AnyAsync(ct))
            return true;

        // A reported quantity on a position counts as well, as does any
        // production-time booking.
        if (await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)
                && x.QuantityMade != null && x.QuantityMade != 0)
            .AnyAsync(ct))
            return true;

        // ProductionTimes uses BelnrId and BelposId as the order and position keys.
        return await beasContext.ProductionTimes.AsNoTracking()
            .Where(x => x.BelnrId == docEntry && affected.Contains(x.BelposId))
            .AnyAsync(ct);
    }

    private async Task<bool> IsCollectiveOrderAsync(int docEntry, CancellationToken ct) =>
        await beasContext.WorkOrders.AsNoTracking()
            .AnyAsync(o => o.DocEntry == docEntry && o.CollectiveOrder != null && o.CollectiveOrder != 0, ct);

    private async Task<bool> IsApsPlannedAsync(int docEntry, CancellationToken ct) =>
        await beasContext.WorkOrders.AsNoTracking()
            .AnyAsync(o => o.DocEntry == docEntry && o.ApsStatus == 1, ct);

    private static WorkOrderPositionRefreshCheckDto Blocked(
        WorkOrderPositionRefreshCheckDto result, WorkOrderPositionRefreshBlocker blocker)
    {
        result.CanRefresh = false;
        result.Blocker = blocker;
        result.ReasonKey = blocker switch
        {
            WorkOrderPositionRefreshBlocker.None => null,
            WorkOrderPositionRefreshBlocker.Disabled => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_DISABLED",
            WorkOrderPositionRefreshBlocker.UnknownBehaviour => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_UNKNOWN_BEHAVIOUR",
            WorkOrderPositionRefreshBlocker.CollectiveOrder => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_COLLECTIVE_ORDER",
            WorkOrderPositionRefreshBlocker.PositionClosed => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_POSITION_CLOSED",
            WorkOrderPositionRefreshBlocker.ChangesNotAllowed => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_CHANGES_NOT_ALLOWED",
            WorkOrderPositionRefreshBlocker.QuantityReported => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_QUANTITY_REPORTED",
            WorkOrderPositionRefreshBlocker.DocumentsExist => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_DOCUMENTS_EXIST",
            WorkOrderPositionRefreshBlocker.ApsPlanned => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_APS_PLANNED",
            _ => null
        };
        return result;
    }

    private static BusinessRuleException Refused(WorkOrderPositionRefreshBlocker blocker)
    {
        var (code, message) = blocker switch
        {
            WorkOrderPositionRefreshBlocker.Disabled => ("WO_POSITION_REFRESH_DISABLED",
                "Structure refresh is switched off for this company."),
            WorkOrderPositionRefreshBlocker.UnknownBehaviour => ("WO_POSITION_REFRESH_UNKNOWN_BEHAVIOUR",
                "The company's structure-refresh setting holds a value Beas does not recognise."),
            WorkOrderPositionRefreshBlocker.CollectiveOrder => ("WO_POSITION_REFRESH_COLLECTIVE_ORDER",
                "A collective order's structure cannot be refreshed."),
            WorkOrderPositionRefreshBlocker.PositionClosed => ("WO_POSITION_REFRESH_POSITION_CLOSED",
                "The position is closed."),
            WorkOrderPositionRefreshBlocker.ChangesNotAllowed => ("WO_POSITION_REFRESH_CHANGES_NOT_ALLOWED",
                "Changes are not allowed on this position."),
            WorkOrderPositionRefreshBlocker.QuantityReported => ("WO_POSITION_REFRESH_QUANTITY_REPORTED",
                "A quantity has already been reported against this position or a subassembly."),
            WorkOrderPositionRefreshBlocker.DocumentsExist => ("WO_POSITION_REFRESH_DOCUMENTS_EXIST",
                "Documents already exist for this position, so the structure cannot be rebuilt."),
            WorkOrderPositionRefreshBlocker.ApsPlanned => ("WO_POSITION_REFRESH_APS_PLANNED",
                "The work order is planned by APS, so its structure cannot be refreshed."),
            _ => ("WO_POSITION_REFRESH_BLOCKED", "The structure cannot be refreshed for this position.")
        };
        return new BusinessRuleException(code, $"SYSTEM.MESSAGES.ERRORS.{code}", message);
    }

    private async Task ApplyScopeAsync(WorkOrderPositionRefreshCheckDto result, CancellationToken ct)
    {
        // The default refresh rebuilds BOM and routing and removes every row
        // that is no longer in the item structure.
        if (string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase))
        {
            result.RefreshesBom = true;
            result.RefreshesRouting = true;
            result.DeletesRemovedBom = true;
            result.DeletesRemovedRouting = true;
            return;
        }

        // Add refreshes BOM and routing but removes nothing.
        if (string.Equals(result.EffectiveBehaviour, "Add", StringComparison.OrdinalIgnoreCase))
        {
            result.RefreshesBom = true;
            result.RefreshesRouting = true;
            result.DeletesRemovedBom = false;
            result.DeletesRemovedRouting = false;
            return;
        }

        // Refresh / ForceRefresh: the refresh type setting selects which parts
        // are refreshed.
        var type = (await ReadCompanySetupAsync(TypeSetting, ct))?.Trim() ?? string.Empty;
        // Used only when the refresh type is unset. Example: auftr_apl_overwrite "J" gives "B"
        // (BOM only); any other value gives "A" (both BOM and routing).
        if (type.Length == 0)
        {
            type = string.Equals((await ReadCompanySetupAsync(LegacyRoutingOverwriteSetting, ct))?.Trim(), "J", StringComparison.OrdinalIgnoreCase)
                ? "B" : "A";
        }

        // An unrecognised type such as "X" leaves both flags false, so the refresh would rebuild
        // neither the BOM nor the routing.
        result.RefreshesBom = type == "A" || type == "B";
        result.RefreshesRouting = type == "A" || type == "R";
        if (!string.Equals(result.EffectiveBehaviour, "Refresh", StringComparison.OrdinalIgnoreCase))
        {
            result.DeletesRemovedBom = false;
            result.DeletesRemovedRouting = false;
            return;
        }

        // Only Refresh removes rows, unless the company's delete flags say no.
        result.DeletesRemovedBom = result.RefreshesBom
            && IsYes(await ReadCompanySetupAsync(DeleteBomSetting, ct), fallback: true);
        // An empty delete flag counts as yes. Rows are deleted only for a part that is actually
        // being refreshed.
        result.DeletesRemovedRouting = result.RefreshesRouting
            && IsYes(await ReadCompanySetupAsync(DeleteRoutingSetting, ct), fallback: true);
    }

    // ----------------------------------------------------------------
    // Refresh
    // ----------------------------------------------------------------

    public async Task<WorkOrderPositionRefreshResultDto> RefreshAsync(
        int docEntry, int lineNumber, string? currentUser = null, CancellationToken ct = default)
    {
        // RefreshAsync repeats the full check rather than trusting an earlier CanRefreshAsync,
        // because the data may have changed in between.
        var check = await CheckAsync(docEntry, lineNumber, ct);
        if (!check.CanRefresh)
            throw Refused(check.Blocker);

        // The native path: a full rebuild for the default refresh without
        // protected sub-assemblies, a merge for everything else. A non-null
        // answer names why the native path cannot take it.
        if (positions != null)
        {
            var isDefault = string.Equals(check.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase);

            // The repository calls and the legacy call use CancellationToken.None, so once a write
            // has started, cancelling cannot leave it half applied.
            string? unsupported = isDefault && check.SkippedLineNumbers.Count == 0
                ? await positions.RebuildStructureAsync(
                    docEntry,
                    lineNumber,
                    currentUser ?? string.Empty,
                    CancellationToken.None)
                : await positions.MergeStructureAsync(
                    docEntry, lineNumber,
                    isDefault
                        ? FullRefreshScope(check)
                        : check,
                    currentUser ?? string.Empty,
                    CancellationToken.None);

            // A null answer means the native path did the work. Any other value is the reason the
            // request falls through to the legacy service.
            if (unsupported is null)
            {
                // The follow-ups run on both success paths. A failure in the recalculation
                // propagates even though the structure is already changed.
                await RunDesktopFormFollowUpsAsync(docEntry, lineNumber);

                return new WorkOrderPositionRefreshResultDto
                {
                    DocEntry = docEntry,
                    LineNumber = lineNumber,
                    AppliedBehaviour = check.EffectiveBehaviour,
                    RefreshedBom = check.RefreshesBom,
                    RefreshedRouting = check.RefreshesRouting,
                    AffectedLineNumbers = [.. (await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, CancellationToken.None))
                        .Where(l => !check.SkippedLineNumbers.Contains(l))]
                };
            }

            logger.LogInformation("Work order position {DocEntry}/{LineNumber}: structure refresh goes to the legacy service: {Reason}",
                docEntry, lineNumber, unsupported);

            // The legacy refresh must not stop on a question only a desktop
            // user could answer.
            await positions.EnsureLegacyRefreshAsksNothingAsync(docEntry, lineNumber, check, ct);
        }

        var path = $"/odata4/v1/WorkorderPos/RefreshWOPos({docEntry},{lineNumber})";

        var httpResponse = await legacyApiClient.GetAsync(path, CancellationToken.None);
        var content = await httpResponse.Content.ReadAsStringAsync(CancellationToken.None);

        // A client on the server that predates the function reports it as not
        // defined; that is translated into an actionable message.
        if (!httpResponse.IsSuccessStatusCode)
        {
            // If the body yields no message, the raw body, which may be empty, is used as the
            // error text.
            var renrizaError = LegacyFunctionResponse.ExtractErrorMessage(content) ?? content;
            logger.LogError("Legacy structure refresh failed for work order position {DocEntry}/{LineNumber} (behaviour {Behaviour}, documents {DocumentsExist}): HTTP {StatusCode} {Message}",
                docEntry, lineNumber, check.EffectiveBehaviour, check.DocumentsExist, (int)httpResponse.StatusCode, renrizaError);
            if (renrizaError.Contains("is not a defined function", StringComparison.OrdinalIgnoreCase))
            {
                throw new BusinessRuleException(
                    "WO_POSITION_REFRESH_CLIENT_TOO_OLD",
                    "SYSTEM.MESSAGES.ERRORS." + "WO_POSITION_REFRESH_CLIENT_TOO_OLD",
                    "The Beas client installed on the server does not support " +
                    "Structure Refresh yet. It needs Beas 2026.09 or later.");
            }

            throw new RenrizaOperationException("RENRIZA Error: " + renrizaError, (int)httpResponse.StatusCode);
        }

        // A 2xx response can still be a failure: this function signals failure with any non-blank
        // body.
        if (LegacyFunctionResponse.IsFailure(content))
            throw new RenrizaOperationException(
                "The legacy service could not refresh the structure. Check the work order position's documents and phantom assemblies.",
                Microsoft.AspNetCore.Http.StatusCodes.Status502BadGateway);

        // The legacy result reports the whole subtree, with no lines skipped.
        var affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, CancellationToken.None);

        await RunDesktopFormFollowUpsAsync(docEntry, lineNumber);

        return new WorkOrderPositionRefreshResultDto
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            AppliedBehaviour = check.EffectiveBehaviour,
            RefreshedBom = check.RefreshesBom,
            RefreshedRouting = check.RefreshesRouting,
            AffectedLineNumbers = affected
        };
    }

    /// <summary>
    /// The part of the Desktop's "Refresh position data" that runs after the
    /// structure itself: the item master data copy and the recalculation of the
    /// production order's totals. The copy runs first and the recalculation
    /// last so the totals already include the refreshed position's values.
    /// A failed copy is logged and does not stop the recalculation.
    /// </summary>
    private async Task RunDesktopFormFollowUpsAsync(int docEntry, int lineNumber)
    {
        // The structure was changed outside this context's change tracker, so
        // the follow-ups start from a clean tracker.
        beasContext.ChangeTracker.Clear();

        try
        {
            await CopyItemMasterDataAsync(docEntry, lineNumber);
        }
        catch (Exception ex)
        {
            // The structure is already refreshed; drop whatever the failed copy
            // left in the tracker and carry on with the recalculation.
            logger.LogWarning(ex, "Work order position {DocEntry}/{LineNumber}: structure refreshed, but the item master data could not be copied onto the position",
                docEntry, lineNumber);
            // Clearing the tracker here stops a half-applied copy from being saved by the
            // recalculation's SaveChanges.
            beasContext.ChangeTracker.Clear();
        }

        await new AssemblyQuantityRefresher(beasContext)
            .RecalculateTotalsAfterCommitAsync(docEntry, logger, CancellationToken.None);
    }

    /// <summary>
    /// Copies the item's name, drawing number, DIN, match code and raw material
    /// onto the refreshed position, as the Desktop does. The item version's
    /// drawing number and description take precedence where they are set.
    /// </summary>
    private async Task CopyItemMasterDataAsync(int docEntry, int lineNumber)
    {
        var position = await beasContext.WorkOrdersPositions
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, CancellationToken.None);

        var itemCode = (position?.ItemCode ?? string.Empty).Trim();
        // A position that is missing or has no item code is left as it is, and no master data is
        // copied.
        if (position == null || itemCode.Length == 0)
            return;

        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new ItemMasterData(
                i.ItemName, i.DrawingNumber, i.DinStandard, i.MatchCode, i.RawMaterialCode))
            .FirstOrDefaultAsync(CancellationToken.None);

        if (item == null)
            return;

        // Null master-data fields are stored as empty strings, so they overwrite the earlier
        // values instead of keeping them.
        position.ItemName = item.ItemName ?? string.Empty;
        position.DrawingNumber = item.DrawingNumber ?? string.Empty;
        position.Din = item.Din ?? string.Empty;
        position.MatchCode = item.MatchCode ?? string.Empty;
        position.RawMaterialId = item.RawMaterialId ?? string.Empty;

        // The version runs after the master-data copy so that its non-empty values win over the
        // item's values.
        await ApplyItemVersionAsync(position, itemCode);

        await beasContext.SaveChangesAsync(CancellationToken.None);
    }

    /// <summary>
    /// The item's version row: its drawing number replaces the one the item
    /// master data just delivered and its description the position label.
    /// </summary>
    private async Task ApplyItemVersionAsync(WorkOrderPositionDB position, string itemCode)
    {
        // With no version set, the item master data stays as copied.
        var versionCode = (position.Version ?? string.Empty).Trim();
        if (versionCode.Length == 0)
            return;

        var version = await beasContext.ItemVersions.AsNoTracking()
            .Where(v => v.ItemCode == itemCode && v.Version == versionCode)
            .Select(v => new ItemVersionData(v.DrawingNumber, v.Description))
            .FirstOrDefaultAsync(CancellationToken.None);

        if (version == null)
            return;

        // Empty version values keep the item master values that were copied before.
        if (!string.IsNullOrEmpty(version.DrawingNumber))
            position.DrawingNumber = version.DrawingNumber;
        if (!string.IsNullOrEmpty(version.Description))
            position.ItemName = version.Description;
    }

    /// <summary>
    /// The check widened to a full Refresh scope: BOM and routing are rebuilt
    /// and every row no longer in the item structure is removed.
    /// </summary>
    private static WorkOrderPositionRefreshCheckDto FullRefreshScope(WorkOrderPositionRefreshCheckDto check) => new()
    {
        DocEntry = check.DocEntry,
        LineNumber = check.LineNumber,
        ConfiguredBehaviour = check.ConfiguredBehaviour,
        EffectiveBehaviour = "Refresh",
        RefreshesBom = true,
        RefreshesRouting = true,
        DeletesRemovedBom = true,
        DeletesRemovedRouting = true,
        AffectedLineNumbers = check.AffectedLineNumbers,
        SkippedLineNumbers = check.SkippedLineNumbers
    };

    // ----------------------------------------------------------------
    // com.setup
    // ----------------------------------------------------------------

    /// <summary>Beas' switches are either "J" (yes) or "N" (no); an empty value counts as <paramref name="fallback"/>.</summary>
    private static bool IsYes(string? flag, bool fallback)
    {
        var value = (flag ?? string.Empty).Trim();
        // An empty value returns the fallback. Besides "J", "Y" and "1" also count as yes; every
        // other value is no.
        return value.Length == 0
            ? fallback
            : string.Equals(value, "J", StringComparison.OrdinalIgnoreCase)
              || string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase)
              || value == "1";
    }

    /// <summary>
    /// Only company-wide rows, where the trimmed User is empty, are read. Per-user overrides are
    /// ignored. With several matching rows, which one is returned is not defined.
    /// </summary>
    private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct) =>
        beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);

    private sealed record ItemMasterData(
        string? ItemName, string? DrawingNumber, string? Din, string? MatchCode, string? RawMaterialId);

    private sealed record ItemVersionData(string? DrawingNumber, string? Description);

    /// <summary>The position facts the precheck needs, in one query.</summary>
    private record PositionFacts(bool Closed, int? CanModifyWo, decimal? QuantityMade);
}
