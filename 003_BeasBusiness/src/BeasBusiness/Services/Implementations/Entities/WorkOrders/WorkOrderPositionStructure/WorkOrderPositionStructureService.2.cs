using BeasBusiness.Data;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using QcOrderDB = BeasBusiness.Models.QcOrder.QcOrderDB;
using ProductionTimeDB = BeasBusiness.Models.ProductionTime.ProductionTimeDB;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderPositionStructure;

/// <summary>Legacy structure refresh (§5.5): the configured behaviour, a refreshable position, and the specific
/// documents that make a per-position refresh unsafe (transfer requests, reservations, stock transfers, purchase
/// orders/invoices, quality orders, time receipts, booked materials, reported quantities, production times).</summary>
public class WorkOrderPositionStructureService : IWorkOrderPositionStructureRepository
{
    // Company rows of BEAS_SYSTEM_SETTINGS (left-padded variable, empty user), matching the legacy reads.
    private const string BehaviourSetting = "worefreshbehavior";
    /// <summary>
    /// Used when the behaviour setting is missing or blank, and also as the effective behaviour
    /// when no documents exist.
    /// </summary>
    private const string DefaultBehaviour = "NoDoc";
    private const string TypeSetting = "worefreshtype";
    private const string LegacyRoutingOverwriteSetting = "auftr_apl_overwrite";
    private const string DeleteBomSetting = "worefreshdeletebom";
    private const string DeleteRoutingSetting = "worefreshdeleteop";

    // Legacy base type of a reservation for a work order (BacWorkOrder in Reservation.pas).
    private const string ReservationWorkOrderBaseType = "wo";
    /// <summary>
    /// Scoped to a DbContext, so one instance must not run these queries concurrently. Every read
    /// is AsNoTracking and nothing is saved.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly ILegacyApiClient legacyApiClient;
    private readonly ILogger<WorkOrderPositionStructureService> logger;

    public WorkOrderPositionStructureService(
        BeasDbContext beasContext,
        ILegacyApiClient legacyApiClient,
        ILogger<WorkOrderPositionStructureService> logger)
    {
        this.beasContext = beasContext;
        this.legacyApiClient = legacyApiClient;
        this.logger = logger;
    }

    public async Task<WorkOrderPositionRefreshCheckDto> CanRefreshAsync(int docEntry, int lineNumber,
        CancellationToken ct = default)
    {
        var position = await this.beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .Select(p => new PositionFacts(p.Closed, p.CanModifyWo, p.QuantityMade))
            .FirstOrDefaultAsync(ct);
        // A missing position throws instead of returning a blocked result, so callers can tell
        // "not found" apart from "not allowed".
        if (position is null)
        {
            throw new KeyNotFoundException(
                $"WorkOrderPosition with DocEntry '{docEntry}' and LineNumber '{lineNumber}' not found.");
        }

        // --- Refreshability. Order mirrors WO_Free_RefreshWoPos's reason order for the unsafe causes.
        var configuredBehaviour =
            (await ReadCompanySetupAsync(BehaviourSetting, ct))?.Trim() is { Length: > 0 } behaviour
                ? behaviour
                : DefaultBehaviour;

        // Collected before any blocker is checked, so blocked results still report which positions
        // the refresh would cover.
        var affectedLines = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

        var result = new WorkOrderPositionRefreshCheckDto
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            ConfiguredBehaviour = configuredBehaviour,
            EffectiveBehaviour = configuredBehaviour,
            AffectedLineNumbers = affectedLines
        };

        // Checked before "Disabled" so any value outside the known set blocks with its own reason.
        // An empty or whitespace setting has already become the default "NoDoc" above.
        if (!KnownBehaviours.Contains(configuredBehaviour))
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.UnknownBehaviour);
        }

        if (string.Equals(configuredBehaviour, "Disabled", StringComparison.OrdinalIgnoreCase))
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.Disabled);
        }

        // Collective preprocessing orders can't be refreshed per position (WO_Free_RefreshWoPos step 1).
        if (await IsCollectiveOrderAsync(docEntry, ct))
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.CollectiveOrder);
        }

        if (position.Closed)
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.PositionClosed);
        }

        // Only exactly 1 allows changes. A null flag blocks as well.
        if (position.CanModifyWo != 1)
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.ChangesNotAllowed);
        }

        // A null quantity counts the same as zero, meaning nothing reported.
        if (position.QuantityMade is not null && position.QuantityMade != 0)
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.QuantityReported);
        }

        // Computed only once the cheaper blockers pass. Results blocked earlier keep the DTO's
        // default for DocumentsExist.
        result.DocumentsExist = await DocumentsExistAsync(docEntry, affectedLines, ct);

        // §9.4 D2: when refresh behaviour is configured as "Refresh" but the order has no documents, the
        // effective behaviour collapses to the default "No Documents" variant. Legacy already behaved this
        // way (WO_Free_RefreshWoPos → WO_Free_RefreshOrderNoDoc) — this reflects the actual outcome.
        if ((string.Equals(configuredBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase)
             || string.Equals(configuredBehaviour, "Refresh", StringComparison.OrdinalIgnoreCase))
            && !result.DocumentsExist)
        {
            result.EffectiveBehaviour = DefaultBehaviour;
        }

        // The default ("No Documents") variant refuses to run when any document exists at all
        // (WO_Free_RefreshOrderNoDoc). With an explicit preserve behaviour the service preserves documents it can
        // and blocks per cause below (WO_Free_RefreshWoPos reasons 3..9).
        if (string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase)
            && result.DocumentsExist)
        {
            return Blocked(result, WorkOrderPositionRefreshBlocker.DocumentsExist);
        }

        // Scope is filled only for refreshable results, so blocked results leave the
        // Refreshes/Deletes flags at their defaults.
        await ApplyScopeAsync(result, ct);

        result.CanRefresh = true;
        result.Blocker = WorkOrderPositionRefreshBlocker.None;
        return result;
    }

    // Behaviours the legacy refresh dispatcher (WO_Free_RefreshWoPos) recognises; anything else blocks.
    private static readonly IReadOnlySet<string> KnownBehaviours =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Disabled", DefaultBehaviour, "Add", "Refresh", "ForceRefresh"
        };

    public async Task<WorkOrderPositionRefreshResultDto> RefreshAsync(int docEntry, int lineNumber,
        CancellationToken ct = default)
    {
        // The full check runs again here, so a position that became blocked since the caller last
        // checked is refused with 409 and that blocker's reason key. The generic key is used only
        // if no key was set.
        var check = await CanRefreshAsync(docEntry, lineNumber, ct);
        if (!check.CanRefresh)
        {
            throw new RenrizaOperationException(
                check.ReasonKey ?? "WORK_ORDER_POSITIONS.REFRESH_STRUCTURE_BLOCKED_GENERIC", 409);
        }

        var relativeUri = $"/odata4/v1/WorkorderPos/RefreshWOPos({docEntry},{lineNumber})";
        // The legacy call and the body read use CancellationToken.None, so a caller cancelling
        // after the check passed does not abandon a rebuild the legacy side may already be
        // applying.
        var response = await this.legacyApiClient.GetAsync(relativeUri, CancellationToken.None);
        var body = await response.Content.ReadAsStringAsync(CancellationToken.None);

        // Legacy failures (including its defensive "no record selected") come back as a non-2xx OData error or an
        // empty/false value.
        if (!response.IsSuccessStatusCode)
        {
            // Falls back to the raw body when no OData error message can be extracted, so the
            // exception always carries some legacy text.
            var legacyMessage = LegacyFunctionResponse.ExtractErrorMessage(body) ?? body;
            this.logger.LogError(
                "Legacy structure refresh failed for work order position {DocEntry}/{LineNumber} (behaviour {Behaviour}, documents {DocumentsExist}): HTTP {StatusCode} {Message}",
                docEntry, lineNumber, check.EffectiveBehaviour, check.DocumentsExist, (int)response.StatusCode,
                legacyMessage);
            throw new RenrizaOperationException(
                $"RENRIZA Error: {legacyMessage}",
                (int)response.StatusCode);
        }

        // A 2xx status can still carry a failed legacy result, such as an empty or false value.
        // That case is reported as 502 rather than using the legacy status.
        if (LegacyFunctionResponse.IsFailure(body))
        {
            throw new RenrizaOperationException(
                "The legacy service could not refresh the structure. Check the work order position's documents and phantom assemblies.",
                502);
        }

        // Re-queried after the refresh — legacy deletes positions that left the structure, so this is what remains.
        var affectedLines = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, CancellationToken.None);

        return new WorkOrderPositionRefreshResultDto
        {
            DocEntry = docEntry,
            LineNumber = lineNumber,
            AppliedBehaviour = check.EffectiveBehaviour,
            RefreshedBom = check.RefreshesBom,
            RefreshedRouting = check.RefreshesRouting,
            AffectedLineNumbers = affectedLines
        };
    }

    /// <summary>
    /// Mutates and returns the same instance, so fields already set (lines, behaviours) survive.
    /// The None blocker maps to a null reason key.
    /// </summary>
    private static WorkOrderPositionRefreshCheckDto Blocked(WorkOrderPositionRefreshCheckDto result,
        WorkOrderPositionRefreshBlocker blocker)
    {
        result.CanRefresh = false;
        result.Blocker = blocker;
        result.ReasonKey = blocker switch
        {
            WorkOrderPositionRefreshBlocker.Disabled => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_DISABLED",
            WorkOrderPositionRefreshBlocker.UnknownBehaviour =>
            "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_UNKNOWN_BEHAVIOUR",
            WorkOrderPositionRefreshBlocker.CollectiveOrder =>
            "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_COLLECTIVE_ORDER",
            WorkOrderPositionRefreshBlocker.PositionClosed =>
            "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_POSITION_CLOSED",
            WorkOrderPositionRefreshBlocker.ChangesNotAllowed => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_CHANGES_NOT_ALLOWED",
            WorkOrderPositionRefreshBlocker.QuantityReported => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_QUANTITY_REPORTED",
            WorkOrderPositionRefreshBlocker.DocumentsExist => "WORK_ORDER_POSITIONS.REFRESH_BLOCKED_DOCUMENTS_EXIST",
            _ => null
        };
        return result;
    }

    /// <summary>Resolves the structure-refresh mode exactly like WO_Free_RefreshWoPos + WO_Free_RefreshOrderNoDoc:
    /// a configured "Add"/"Refresh" runs as configured; otherwise worefreshtype (falling back to the legacy
    /// auftr_apl_overwrite flag) decides whether BOM and/or routing are replaced ("A" both, "B" BOM, "R" routing).
    /// Deletion of rows that left the structure has its own toggles (defaults "J"/"J").</summary>
    private async Task ApplyScopeAsync(WorkOrderPositionRefreshCheckDto result, CancellationToken ct)
    {
        // The default variant rebuilds both BOM and routing and deletes rows that left the
        // structure, without reading any type settings.
        if (string.Equals(result.EffectiveBehaviour, DefaultBehaviour, StringComparison.OrdinalIgnoreCase))
        {
            result.RefreshesBom = true;
            result.RefreshesRouting = true;
            result.DeletesRemovedBom = true;
            result.DeletesRemovedRouting = true;
            return;
        }

        if (string.Equals(result.EffectiveBehaviour, "Add", StringComparison.OrdinalIgnoreCase))
        {
            // "Add" only creates missing positions — nothing is deleted and nothing existing is replaced.
            result.RefreshesBom = true;
            result.RefreshesRouting = true;
            result.DeletesRemovedBom = false;
            result.DeletesRemovedRouting = false;
            return;
        }

        // Only "Refresh" and "ForceRefresh" reach this point. A missing or blank worefreshtype
        // falls back to auftr_apl_overwrite: "J" gives "B" (BOM only), and anything else,
        // including missing, gives "A".
        var type = (await ReadCompanySetupAsync(TypeSetting, ct))?.Trim() ?? string.Empty;
        if (type.Length == 0)
        {
            var legacyOverwrite = (await ReadCompanySetupAsync(LegacyRoutingOverwriteSetting, ct))?.Trim();
            type = string.Equals(legacyOverwrite, "J", StringComparison.OrdinalIgnoreCase)
                ? "B"
                : "A";
        }

        // The comparison is case-sensitive and exact. An unrecognised type such as "X" refreshes
        // neither BOM nor routing, and then deletes nothing.
        result.RefreshesBom = type == "A"
                              || type == "B";
        result.RefreshesRouting = type == "A"
                                  || type == "R";
        // Deletion is only considered for a part that is refreshed. A missing or blank delete
        // setting counts as yes, per the fallback passed here.
        result.DeletesRemovedBom = result.RefreshesBom && IsYes(await ReadCompanySetupAsync(DeleteBomSetting, ct), true);
        result.DeletesRemovedRouting =
            result.RefreshesRouting && IsYes(await ReadCompanySetupAsync(DeleteRoutingSetting, ct), true);
    }

    /// <summary>True when any document exists that would make a per-position refresh unsafe: the order or one of
    /// the affected positions flagged with PrintFlag = "J" (WO_Free_RefreshOrderNoDoc), or a transfer request,
    /// reservation, stock transfer, purchase order/invoice, quality order, time receipt, booked material, made
    /// quantity or production time for one of the affected positions.</summary>
    private async Task<bool> DocumentsExistAsync(int docEntry, List<int> affected, CancellationToken ct)
    {
        // 1. Whole-order: WorkOrder.PrintFlag = "J" (materials issue / final delivery, WO_Free_RefreshOrderNoDoc).
        if (await this.beasContext.WorkOrders.AsNoTracking().AnyAsync(
                o => o.DocEntry == docEntry && o.PrintFlag == "J", ct))
        {
            return true;
        }

        // 2. Per-position: PrintFlag = "J" on one of the affected positions.
        if (await this.beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(
                p => p.DocEntry == docEntry && affected.Contains(p.LineNumber) && p.PrintFlag == "J", ct))
        {
            return true;
        }

        // 3. A transfer request generated for a line of this order (≤ DRAFT_SCHEMA §9.4 D3).
        if (await this.beasContext.TransferRequestLines.AsNoTracking().AnyAsync(
                x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct))
        {
            return true;
        }

        // 4. A reservation for a line of this order.
        if (await this.beasContext.Reservations.AsNoTracking().AnyAsync(
                x => x.BaseType == ReservationWorkOrderBaseType && x.BaseDocEntry == docEntry
                     && x.BaseLineNum != null && affected.Contains(x.BaseLineNum.Value), ct))
        {
            return true;
        }

        // 5. A stock transfer for a line of this order.
        if (await this.beasContext.StockTransferLines.AsNoTracking().AnyAsync(
                x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct))
        {
            return true;
        }

        // 6. A purchase order for a line of this order.
        if (await this.beasContext.PurchaseOrderLines.AsNoTracking().AnyAsync(
                x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct))
        {
            return true;
        }

        // 7. A purchase invoice for a line of this order.
        if (await this.beasContext.PurchaseInvoiceLines.AsNoTracking().AnyAsync(
                x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct))
        {
            return true;
        }

        // 8. A quality order generated for a production position of this order.
        if (await this.beasContext.QcOrders.AsNoTracking().AnyAsync(
                x => x.ProductionDocEntry == docEntry && x.ProductionPositionId != null
                     && affected.Contains(x.ProductionPositionId.Value), ct))
        {
            return true;
        }

        // 9. A time receipt for one of the order's positions.
        if (await this.beasContext.WorkOrderTimeReceipts.AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct))
        {
            return true;
        }

        // 10. Booked quantity on a material line (already issued).
        if (await this.beasContext.WorkOrderMaterials.AsNoTracking().AnyAsync(
                x => x.DocEntry == docEntry && affected.Contains(x.LineNumber)
                     && x.BookedQuantity != null && x.BookedQuantity != 0, ct))
        {
            return true;
        }

        // 11. Quantity made on one of the affected positions.
        if (await this.beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(
                p => p.DocEntry == docEntry && affected.Contains(p.LineNumber) && p.QuantityMade != null && p.QuantityMade != 0, ct))
        {
            return true;
        }

        // 12. Production-time records for one of the order's positions.
        if (await this.beasContext.ProductionTimes.AsNoTracking().AnyAsync(
                x => x.BelnrId == docEntry && affected.Contains(x.BelposId), ct))
        {
            return true;
        }

        // Each check returns on the first hit, so later queries run only when earlier ones found
        // nothing.
        return false;
    }

    /// <summary>The position and its whole (phantom) subassembly tree: the requested position number plus every
    /// position whose ParentLineNumber chains back to it.</summary>
    private async Task<List<int>> CollectPositionAndSubassembliesAsync(int docEntry, int lineNumber,
        CancellationToken ct)
    {
        // All positions of the order are loaded once and the tree is walked in memory, which
        // avoids one query per level.
        var positions = await this.beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry)
            .Select(p => new { p.LineNumber, p.ParentLineNumber })
            .ToListAsync(ct);
        // Positions without a parent are only reachable as the starting line. Example: 10 has
        // children 20 and 30, and 30 has child 40, so starting at 10 yields [10, 20, 30, 40].
        var childrenByParent = positions
            .Where(p => p.ParentLineNumber != null)
            .GroupBy(p => p.ParentLineNumber!.Value)
            .ToDictionary(g => g.Key, g => g.Select(p => p.LineNumber).ToList());

        var collected = new List<int>();
        var visited = new HashSet<int>();
        var queue = new Queue<int>([lineNumber]);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            // The visited set stops duplicates and ParentLineNumber cycles, so a position is
            // listed at most once and the loop always ends. The requested line is always first,
            // even if it has no children.
            if (!visited.Add(current))
            {
                continue;
            }

            collected.Add(current);
            if (childrenByParent.TryGetValue(current, out var children))
            {
                foreach (var child in children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        return collected;
    }

    /// <summary>
    /// Case-insensitive "J" or "Y", or exactly "1", count as yes. Any other non-blank value, such
    /// as "N" or "0", is no. Blank or null returns the fallback.
    /// </summary>
    private static bool IsYes(string? flag, bool fallback)
    {
        var normalized = (flag ?? string.Empty).Trim();
        if (normalized.Length == 0)
        {
            return fallback;
        }

        return string.Equals(normalized, "J", StringComparison.OrdinalIgnoreCase)
               || string.Equals(normalized, "Y", StringComparison.OrdinalIgnoreCase)
               || normalized == "1";
    }

    /// <summary>True when the order is referenced by a collective preprocessing order. Legacy's
    /// WO_Free_RefreshWoPos blocks the per-position refresh for these orders, recommending the order-level refresh
    /// instead.</summary>
    private Task<bool> IsCollectiveOrderAsync(int docEntry, CancellationToken ct) => this.beasContext.WorkOrders
        .AsNoTracking()
        .AnyAsync(o => o.DocEntry == docEntry
                       && o.CollectiveOrder != null
                       && o.CollectiveOrder != 0, ct);

    /// <summary>BEAS_SYSTEM_SETTINGS company value (padded variable key, empty user), null when missing.</summary>
    private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct) => this.beasContext
        .BeasSysSetup.AsNoTracking()
        .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
        .Select(s => s.Value)
        .FirstOrDefaultAsync(ct);

    /// <summary>The scalar columns WO_Free_RefreshWoPos reads before dispatching (PosTabHandling in BusinessLogic).</summary>
    private record PositionFacts(bool Closed, int? CanModifyWo, decimal? QuantityMade);
}
