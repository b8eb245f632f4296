/*
 * Reads work order positions and the records tied to one position: the mapped positions, the
 * recalculation and Beas journals, goods movements, serial reservations and demand links. Goods
 * movements come from four queries for receipts, issues, stock transfers and transfer requests.
 * Receipts, issues and transfers get batch or transfer details attached, then all four are merged,
 * sorted and given units from the item master in one lookup. Demands load the position's links
 * first, then fetch sales order lines, reserve invoice lines, stock, deliveries and delivery
 * batches by the linked base entries, and combine them per link through ToDemand.
 */
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using BeasBusiness.Services.Repositories.Entities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Liest Fertigungsauftragspositionen.
/// </summary>
public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// The query is deferred and untracked, and each row is projected through the mapper's
    /// FromDbToDto expression, so callers can add filters or paging before anything is executed.
    /// </summary>
    public IQueryable<WorkOrderPositionDto> Get() => beasContext.WorkOrdersPositions.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition.WorkOrderPositionMapper.FromDbToDto);
    private const int FallbackLineNumberStep = 10;
    private const string ReservationWorkOrderBaseType = "wo";
    private const string ReservationTypeStock = "S";
    private const string ReservationDisabledVariable = "reservation_disable";
    private const string ReservationDisabledFlag = "J";
    private const string ChangeLogOrigin = "WorkOrderPositions";
    private const string AssignedReservationType = "A";
    private const string PlannedReservationType = "P";
    private const string StockReservationType = "S";
    private const string ReserveInvoiceBaseType = "13";
    /// <summary>
    /// Object type numbers for sales order, reserve invoice and delivery documents; the delivery
    /// type selects the batch rows for demand deliveries.
    /// </summary>
    private const int SalesOrderObjectType = 17;
    private const int ReserveInvoiceObjectType = 13;
    private const int DeliveryObjectType = 15;
    private const string PurchaseOrderKind = "PurchaseOrder";
    private const string GoodsReceiptKind = "GoodsReceipt";
    private const string PurchaseReturnKind = "GoodsReturn";
    private const string PurchaseInvoiceKind = "Invoice";
    /// <summary>
    /// Object type numbers for purchase orders and goods receipts against purchase orders.
    /// </summary>
    private const int PurchaseOrderObjectType = 22;
    private const int GoodsReceiptPOObjectType = 20;
    private const string CanceledFlag = "Y";
    private const string ServiceDocumentType = "S";
    private const string ClosedLineStatus = "C";
    // Umlagerung (OWTR + WTQ1) und Bestand (OIGN/OIGE + IGN1/IGE1).
    private const int StockTransferObjectType = 67;
    /// <summary>
    /// Object types passed to AttachMovementBatchesAsync so that receipt and issue batch rows are
    /// matched to the right document kind.
    /// </summary>
    private const int GoodsReceiptObjectType = 59;
    private const int GoodsIssueObjectType = 60;
    private const int SapBinFromWarehouse = 2;
    private const int BeasBinOut = 1;
    private const string ReceiptCancellationBaseType = "N";
    private const string IssueCancellationBaseType = "E";
    // Schema fuer die Auftragsposition: Standard 'Std'.
    private const string DefaultCalculationSchema = "Std";
    private const int ProtocolNumberAttempts = 5;

    private const string SubAssemblyCloseSetting = "fert_abgkzsub";
    private const string CloseWorkOrderWithLastPositionSetting = "fthaupt_abg";
    private readonly BeasDbContext beasContext;
    private readonly IWebhookEventPublisher webhookPublisher;
    private readonly ILegacyApiClient legacyApiClient;
    private readonly ILegacyApiFollowUps followUps;
    private readonly IChangeLogRepository changeLog;
    private readonly ILogger<WorkOrderPositionsService> logger;
    private readonly IServiceProvider services;
    private readonly IPositionJournalReader journalReader;
    private IExplosionLookups? explosionLookups;
    /// <summary>
    /// Cache keyed by a six-part tuple that lives as long as this service instance, so entries are
    /// shared by every call made on the same instance.
    /// </summary>
    private readonly Dictionary<(int, string, string, string, decimal, string), SubAssemblyDefaults> subAssemblyDefaults =
        new Dictionary<(int, string, string, string, decimal, string), SubAssemblyDefaults>();

    /// <summary>
    /// Chains to the internal constructor and supplies a PositionJournalReader built on the same
    /// context, so journal reads use the same database context as the other queries.
    /// </summary>
    public WorkOrderPositionsService(
        BeasDbContext beasContext,
        IWebhookEventPublisher webhookPublisher,
        ILegacyApiClient legacyApiClient,
        ILegacyApiFollowUps followUps,
        IChangeLogRepository changeLog,
        ILogger<WorkOrderPositionsService>? logger = null,
        IServiceProvider? services = null)
        : this(
            beasContext,
            webhookPublisher,
            legacyApiClient,
            followUps,
            changeLog,
            new PositionJournalReader(beasContext),
            logger,
            services)
    {
    }

    /// <summary> Konstruktor mit uebergebenem Journalleser. </summary>
    internal WorkOrderPositionsService(
        BeasDbContext beasContext,
        IWebhookEventPublisher webhookPublisher,
        ILegacyApiClient legacyApiClient,
        ILegacyApiFollowUps followUps,
        IChangeLogRepository changeLog,
        IPositionJournalReader journalReader,
        ILogger<WorkOrderPositionsService>? logger = null,
        IServiceProvider? services = null)
    {
        this.journalReader = journalReader;
        // The null-forgiving operator only silences the compiler; when no provider is passed, the
        // field holds null.
        this.services = services!;
        this.beasContext = beasContext;
        this.webhookPublisher = webhookPublisher;
        this.legacyApiClient = legacyApiClient;
        this.followUps = followUps;
        this.changeLog = changeLog;
        // Falls back to the no-op logger, so logging calls need no null checks.
        this.logger = logger ?? NullLogger<WorkOrderPositionsService>.Instance;
    }

    /// <inheritdoc />
    public Task<List<WorkOrderPositionJournalDto>> GetJournalAsync(
        int docEntry,
        int lineNumber,
        int? calcHeaderId = null,
        int? calcNrId = null,
        CancellationToken ct = default) =>
        GetRecalculationJournalAsync(docEntry, lineNumber, calcNrId, calcHeaderId, ct);

    /// <inheritdoc />
    public Task<List<WorkOrderPositionBeasJournalDto>> GetBeasJournalAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default) =>
        BuildBeasJournalQuery(docEntry, lineNumber).ToListAsync(ct);

    /// <inheritdoc />
    public async Task<List<WorkOrderPositionGoodsMovementDto>> GetGoodsMovementsAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default)
    {
        // Each query is awaited before the next, so the shared context never runs two operations
        // at once.
        var receipts = await BuildGoodsReceiptsQuery(docEntry, lineNumber).ToListAsync(ct);
        // Batches are attached with the goods receipt object type so that only batch rows of
        // receipt documents are matched.
        await AttachMovementBatchesAsync(receipts, GoodsReceiptObjectType, ct);

        var issues = await BuildGoodsIssuesQuery(docEntry, lineNumber).ToListAsync(ct);
        // Issues get batch rows for the goods issue object type, not the receipt one.
        await AttachMovementBatchesAsync(issues, GoodsIssueObjectType, ct);

        var transfers = await BuildStockTransfersQuery(docEntry, lineNumber).ToListAsync(ct);
        // Transfers need both bin sides, so they take a separate attach step instead of the plain
        // batch lookup.
        await AttachTransferDetailsAsync(transfers, ct);

        // Transfer requests get no batch or bin details attached.
        var transferRequests = await BuildTransferRequestsQuery(docEntry, lineNumber)
            .ToListAsync(ct);

        // The merged list is ordered by date, then document entry, then line; for example, two
        // movements on the same date with entries 5 and 3 come out as entry 3 first.
        var movements = receipts
            .Concat(issues)
            .Concat(transfers)
            .Concat(transferRequests)
            .OrderBy(m => m.DocDate)
            .ThenBy(m => m.DocEntry)
            .ThenBy(m => m.LineNum)
            .ToList();
        // Movements without an item code are skipped here and later get no unit.
        var itemCodes = movements
            .Where(m => m.ItemCode is not null)
            .Select(m => m.ItemCode!)
            .Distinct()
            .ToList();
        // An empty code list skips the database round trip and yields an empty map; otherwise each
        // item code maps to its inventory unit of measure.
        var unitByItem = itemCodes.Count == 0 ? new() : await beasContext.Items
            .AsNoTracking()
            .Where(i => itemCodes.Contains(i.ItemCode))
            .ToDictionaryAsync(i => i.ItemCode, i => i.InventoryUoMCode, ct);
        foreach (var movement in movements)
        {
            // The unit stays null when the movement has no item code or the code is not found in
            // the item table.
            movement.UnitOfMeasure = movement.ItemCode is not null
                && unitByItem.TryGetValue(movement.ItemCode, out var unit)
                    ? unit
                    : null;
        }
        return movements;
    }

    /// <inheritdoc />
    public async Task<List<WorkOrderPositionSerialReservationDto>> GetSerialReservationsAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default)
    {
        var reservations = await BuildSerialReservationsQuery(docEntry, lineNumber).ToListAsync(ct);
        // With no reservations, the item lookup and the allocation query are skipped entirely.
        if (reservations.Count == 0)
        {
            return reservations;
        }

        // Allocations are looked up by the position's item code; if no position matches,
        // FirstOrDefaultAsync gives the default value.
        var itemCode = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
            .Select(p => p.ItemCode)
            .FirstOrDefaultAsync(ct);
        var serialNumbers = reservations.Select(r => r.SerialNumber).ToList();
        // One query fetches the allocations for all reserved serial numbers at once, instead of
        // one query per serial.
        var allocations = await BuildSerialAllocationsQuery(itemCode, serialNumbers).ToListAsync(ct);
        foreach (var reservation in reservations)
        {
            // Allocations are grouped per serial in memory, so a serial without allocations gets
            // an empty list rather than null.
            reservation.Allocations = allocations
                .Where(a => a.SerialNumber == reservation.SerialNumber)
                .ToList();
        }
        return reservations;
    }

    /// <summary>
    /// Selects the reservations of one position, newest serial number first, and projects only
    /// serial number, quantity and open quantity; Allocations is filled later by
    /// GetSerialReservationsAsync.
    /// </summary>
    internal IQueryable<WorkOrderPositionSerialReservationDto> BuildSerialReservationsQuery(
        int docEntry,
        int lineNumber) =>
        beasContext.WorkOrderPositionReservations
            .AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber)
            .OrderByDescending(r => r.SerialNumber)
            .Select(r => new WorkOrderPositionSerialReservationDto
            {
                SerialNumber = r.SerialNumber,
                Quantity = r.Quantity,
                OpenQuantity = r.OpenQuantity,
            });

    /// <inheritdoc />
    public async Task<List<WorkOrderPositionDemandDto>> GetDemandsAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default)
    {
        var links = await BuildDemandLinksQuery(docEntry, lineNumber).ToListAsync(ct);
        if (links.Count == 0)
        {
            // Without links there is nothing to join, so every follow-up query is skipped.
            return new List<WorkOrderPositionDemandDto>();
        }

        // Links without a base document entry add nothing here, so their demand can only be built
        // from the link itself.
        var baseEntries = links
            .Where(l => l.BaseDocEntry.HasValue)
            .Select(l => l.BaseDocEntry!.Value)
            .Distinct()
            .ToList();
        // The four lookups share the same distinct base entries, and ToDemand joins them to each
        // link in memory.
        var salesOrderLines = await BuildSalesOrderDemandLinesQuery(baseEntries).ToListAsync(ct);
        var invoiceLines = await BuildReserveInvoiceDemandLinesQuery(baseEntries).ToListAsync(ct);
        var stock = await BuildDemandStockQuery(baseEntries).ToListAsync(ct);
        var deliveries = await BuildDemandDeliveriesQuery(baseEntries).ToListAsync(ct);
        // Delivery batch rows are resolved with the delivery object type for each distinct
        // delivery entry found above.
        var deliveryBatches = await ResolveDocumentBatchesAsync(
            DeliveryObjectType,
            deliveries.Select(d => d.DocEntry).Distinct().ToList(),
            ct);
        var itemCodes = links
            .Where(l => l.ItemCode is not null)
            .Select(l => l.ItemCode!)
            .Distinct()
            .ToList();
        var unitByItem = await beasContext.Items
            .AsNoTracking()
            .Where(i => itemCodes.Contains(i.ItemCode))
            .ToDictionaryAsync(i => i.ItemCode, i => i.InventoryUoMCode, ct);
        // Every link becomes one demand, and the result is ordered with the latest ship date
        // first.
        return links
            .Select(link => ToDemand(
                link,
                salesOrderLines,
                invoiceLines,
                stock,
                deliveries,
                deliveryBatches,
                unitByItem))
            .OrderByDescending(demand => demand.ShipDate)
            .ToList();
    }

    /// <summary>
    /// One row per bin side of a stock transfer line, where IsFrom tells the source bin from the
    /// target bin, along with the batch on that bin if there is one.
    /// </summary>
    internal sealed record TransferBinRow(
        int DocEntry,
        int LineNum,
        bool IsFrom,
        string BinCode,
        int? BatchAbsEntry,
        string BatchNumber);
    /// <summary>
    /// One batch or serial row of a document line, where IsSerial tells serial numbers apart from
    /// batches, with quantity, warehouse and batch status.
    /// </summary>
    internal sealed record DocumentBatchRow(
        int DocEntry,
        int LineNum,
        string? WarehouseCode,
        string? ItemCode,
        int? SysNumber,
        decimal? Quantity,
        string DistNumber,
        int? AbsEntry,
        bool IsSerial,
        string BatchStatus);
}
