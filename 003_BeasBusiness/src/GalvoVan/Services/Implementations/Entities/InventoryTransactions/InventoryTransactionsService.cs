using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.CostCenter;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService(
    BeasDbContext beasContext,
    ISapServiceLayerClient sapClient,
    IReservationsRepository reservationsService,
    ISystemSettingsRepository systemSettings,
    IBeasBinBookingRepository binBooking,
    IQcOrderCreationRepository qcOrderCreation,
    ILogger<InventoryTransactionsService> logger) : IInventoryTransactionsRepository
{
    /// <summary>SAP Service Layer entity of a goods issue.</summary>
    private const string GoodsIssueEntity = "InventoryGenExits";

    /// <summary>Transaction type of a manual movement.</summary>
    private const string ManualTransactionType = "M";

    /// <summary>Work-order transaction type: a goods issue posted against a work order.</summary>
    private const string WorkOrderTransactionType = "F";

    /// <summary>BOM line id standing for the work-order position's own item.</summary>
    private const int PositionItemBomLineId = 0;

    /// <summary>Origin written on the posted documents.</summary>
    private const string AppOrigin = "BeasWeb";

    /// <summary>Mark of a document created by the program.</summary>
    private const string BeasCreatedMark = "#";

    /// <summary><c>DocumentScreen</c> of the single-line manual goods issue.</summary>
    private const string GoodsIssueScreen = "Manual Single Issue";

    /// <summary><c>DocumentScreen</c> of the multi-line manual goods issue.</summary>
    private const string MultipleGoodsIssueScreen = "Manual Multiple Issue";

    /// <summary><c>DocumentScreen</c> of the work-order material goods issue.</summary>
    private const string WorkOrderMaterialIssueScreen = "Work Order Material Issue";

    /// <summary><c>DocumentKind</c> of a posted goods issue.</summary>
    private const string GoodsIssueDocument = "goods issue";

    /// <summary>Column lengths of the document fields.</summary>
    private const int VersionMaxLength = 20;
    private const int StationMaxLength = 40;
    private const int ScreenMaxLength = 100;
    private const int DescriptionMaxLength = 200;
    private const int CommentsMaxLength = 254;

    /// <summary>Bin type of an ordinary bin.</summary>
    private const string NoBeasBinType = "0";

    /// <summary>Flag value used to remove a lock.</summary>
    private const string RemoveLockedFlag = "J";

    /// <summary><c>Deleted</c> flag meaning a cancelled (or deleted) document.</summary>
    private const string DeletedFlag = "Y";

    /// <summary><c>Locked</c> flag meaning not locked.</summary>
    private const string NotLockedFlag = "N";

    /// <summary>SAP <c>BoObjectTypes</c> value of a goods issue.</summary>
    private const int GoodsIssueObjectType = 60;

    /// <summary>Line number standing for no batch or serial line.</summary>
    private const int NoBatchOrSerialLine = -1;

    /// <summary>Length limit of the free-text line notes.</summary>
    private const int LineNotesMaxLength = 100;

    /// <summary>Batch number column length.</summary>
    private const int BatchTextMaxLength = 36;

    /// <summary>SAP document entity of a goods receipt.</summary>
    private const string GoodsReceiptEntity = "InventoryGenEntries";

    /// <summary><c>DocumentScreen</c> of the single-line manual goods receipt.</summary>
    private const string GoodsReceiptScreen = "Manual Single Receipt";

    /// <summary><c>DocumentScreen</c> of the multi-line manual goods receipt.</summary>
    private const string MultipleGoodsReceiptScreen = "Manual Multiple Receipt";

    /// <summary><c>DocumentKind</c> of a posted goods receipt.</summary>
    private const string GoodsReceiptDocument = "goods receipt";

    /// <summary><c>BoObjectTypes</c> value of a goods receipt.</summary>
    private const int GoodsReceiptObjectType = 59;

    /// <summary><c>Batches.BatchNum</c> column length.</summary>
    private const int BatchNumberMaxLength = 36;

    /// <summary>SAP document entity of a goods receipt PO.</summary>
    private const string GoodsReceiptPOEntity = "PurchaseDeliveryNotes";

    /// <summary><c>DocumentScreen</c> of the goods-receipt-PO workplace.</summary>
    private const string GoodsReceiptPOScreen = "Goods Receipt PO";

    /// <summary><c>DocumentKind</c> of a posted goods receipt PO.</summary>
    private const string GoodsReceiptPODocument = "goods receipt PO";

    /// <summary><c>BoObjectTypes</c> value of a goods receipt PO.</summary>
    private const int GoodsReceiptPOObjectType = 20;

    /// <summary><c>BoObjectTypes</c> value of a purchase order.</summary>
    private const int PurchaseOrderObjectType = 22;

    /// <summary>Transaction type of a goods receipt PO.</summary>
    private const string GoodsReceiptPOTransactionType = "B";

    /// <summary>SAP <c>BoStatus.bost_Open</c>.</summary>
    private const string OpenStatus = "O";

    /// <summary>SAP <c>Deleted</c> flag meaning a cancelled (or deleted) document.</summary>
    private const string CancelledFlag = "Y";

    /// <summary><c>PurchaseOrders.DocumentType</c> of an item PO (SAP <c>BoPurchaseDocumentType.bodt_Item</c>).</summary>
    private const string ItemDocumentType = "I";

    /// <summary>Flag value of a confirmed document.</summary>
    private const string ConfirmedFlag = "Y";

    /// <summary>Flag value of a drop-ship document.</summary>
    private const string DropShipFlag = "Y";

    /// <summary>Vendor reference column length.</summary>
    private const int VendorReferenceMaxLength = 100;

    /// <summary>Setting of the QC warehouse of a goods receipt.</summary>
    private const string ReceiptQcWarehouseSetting = "mw_wareneingang_whs";

    /// <summary>Setting of the rule when the QC warehouse applies.</summary>
    private const string ReceiptQcWarehouseRuleSetting = "mw_wareneingang_qsy";

    /// <summary>Rule value of a QC warehouse that is always used.</summary>
    private const string ReceiptQcWarehouseAlways = "i";

    /// <summary>Setting of the status a purchase receipt puts a batch on without QC.</summary>
    private const string ReceiptBatchStatusWithoutQcSetting = "batchnumstoqsw";

    /// <summary>Setting of the status a purchase receipt puts a batch on, waiting for QC.</summary>
    private const string ReceiptBatchStatusWithQcSetting = "batchnumstmqsw";

    /// <summary>Setting value that keeps the default batch status.</summary>
    private const string StandardBatchStatus = "S";

    /// <summary>Setting of the status a work-order receipt puts a batch on, waiting for QC.</summary>
    private const string WorkOrderBatchStatusSetting = "batchnumstmqs";

    /// <summary>Batch status used when the setting names no known status.</summary>
    private const string NotAccessibleBatchStatus = "1";

    /// <summary><c>DocumentScreen</c> of the stock transfer.</summary>
    private const string StockTransferScreen = "Manual Single Transfer";

    /// <summary><c>DocumentScreen</c> of the multi-line stock transfer.</summary>
    private const string MultipleStockTransferScreen = "Manual Multiple Transfer";

    /// <summary>SAP document entity of a stock transfer.</summary>
    private const string StockTransferEntity = "StockTransfers";

    /// <summary>SAP <c>BoObjectTypes</c> value of a stock transfer.</summary>
    private const int StockTransferObjectType = 67;

    /// <summary><c>DocumentScreen</c> of the work-order allocation issue.</summary>
    private const string AllocationScreen = "Work Order Allocation";

    // ------------------------------------------------------------------ Item and warehouse defaults

    /// <summary>Resolves an item code typed by the user to the exact item code: an exact match, else a unique case-insensitive match.</summary>
    private async Task<string?> CanonicalItemCodeAsync(string code, CancellationToken ct)
    {
        // An empty code resolves to nothing without querying; the caller sees the same null as for
        // an unknown or ambiguous code.
        if (code.Length == 0) return null;
        string? exact = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == code).Select(i => i.ItemCode).FirstOrDefaultAsync(ct);
        // An exact match wins even when other codes differ from it only in case, so "abc" resolves
        // to "abc" although "ABC" also exists.
        if (exact != null) return exact;
        // The comparison upper-cases both sides with the invariant culture, so the result does not
        // depend on the server's culture.
        string upper = code.ToUpperInvariant();
        List<string> matches = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode.ToUpper() == upper).Select(i => i.ItemCode).Take(2).ToListAsync(ct);
        // Take(2) is enough to tell one match from several; two or more case-insensitive matches
        // count as ambiguous and yield null rather than picking one arbitrarily.
        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Resolves a movement's pricing method from the procurement method's setting, the company's
    /// continuous-inventory flag and the valuation method.
    /// </summary>
    private async Task<string> ResolvePricingAsync(string procurementMethod, CancellationToken ct, string? valuationMethod = null, bool takesOut = false)
    {
        // A missing company row gives null, which is handed to ContinuousInventory.IsOn as it
        // stands.
        string? continuousInventory = await beasContext.CompanyInfo.AsNoTracking().Select(c => c.ContinuousInventory).FirstOrDefaultAsync(ct);
        string setting = InventoryPricing.SettingFor(procurementMethod);
        IReadOnlyDictionary<string, string?> settings = await systemSettings.GetMapAsync([setting]);
        // A procurement method whose setting is absent passes null to Resolve, which then decides
        // the method from the other inputs alone.
        return InventoryPricing.Resolve(ContinuousInventory.IsOn(continuousInventory), settings.GetValueOrDefault(setting), valuationMethod, takesOut);
    }
    // --------------------------------------------------------- Warehouse, bin and batch defaults

    /// <summary>Expiration date of a batch of the item received on the given date.</summary>
    private async Task<DateTime?> ItemExpirationDateAsync(string itemCode, DateTime date, CancellationToken ct)
    {
        // Only the date part of the expiry result is used here.
        return (await ResolveSystemBatchExpiryDateAsync(itemCode, date, ct)).Item1;
    }

    /// <summary>Status of a new batch per the receipt settings.</summary>
    private async Task<string?> NewBatchStatusAsync(string itemCode, string batchNumber, DateTime receiptDate, InventoryTransactionNewBatchContextDto? receipt, CancellationToken ct)
    {
        // An empty company default is turned into null so that every fallback below returns null
        // rather than an empty status.
        string? sapDefault = EmptyToNull(await beasContext.CompanyInfo.AsNoTracking().Select(c => c.DefaultBatchStatus).FirstOrDefaultAsync(ct));
        string receiptType = (receipt?.ReceiptType ?? "").Trim().ToUpperInvariant();
        // Only receipt types "W" (purchase) and "E" (work order) use the receipt settings; any
        // other type, including a missing receipt, keeps the company's default batch status.
        if (receiptType is not "W" and not "E") return sapDefault;
        bool purchase = receiptType == "W";
        // The null-forgiving operator holds because a null receipt gives an empty type and returns
        // above.
        decimal quantity = receipt!.Quantity ?? 0;
        if (purchase && receipt.PurchaseOrderEntry is int orderEntry && receipt.PurchaseOrderLine is int orderLine)
        {
            // NumPerMsr converts the order's purchasing unit to the inventory unit before the QC
            // check; a missing line or a ratio of zero or less falls back to 1, so the quantity
            // passes through unchanged. Example: 5 units at 12 per unit become 60.
            decimal ratio = await beasContext.PurchaseOrderLines.AsNoTracking()
                .Where(l => l.DocEntry == orderEntry && l.LineNum == orderLine).Select(l => l.NumPerMsr).FirstOrDefaultAsync(ct) is decimal r && r > 0 ? r : 1m;
            quantity *= ratio;
        }
        // Whether posting this line would create a QC order decides which status setting applies.
        Models.QcOrder.QcOrderCreation.QcOrderInventoryDocumentLine receiptLine = new(
            0, itemCode, (receipt.WarehouseCode ?? "").Trim(), quantity, batchNumber,
            EmptyToNull(receipt.Version), null, receipt.WorkOrderId, receipt.WorkOrderPositionId,
            receipt.BomLineId, EmptyToNull(receipt.CardCode));
        bool requiresQc = await qcOrderCreation.WouldCreateOrderForDocumentLineAsync(receiptType, receiptDate, receiptLine);
        string settingKey = purchase ? (requiresQc ? ReceiptBatchStatusWithQcSetting : ReceiptBatchStatusWithoutQcSetting) : WorkOrderBatchStatusSetting;
        // A work-order receipt that needs no QC keeps the default; only the waiting-for-QC setting
        // exists for work orders.
        if (!purchase && !requiresQc) return sapDefault;
        string setting = (await systemSettings.GetMapAsync([settingKey])).GetValueOrDefault(settingKey)?.Trim() ?? "";
        // An empty setting always means the default; "S" means the default only for purchase
        // receipts, so on a work-order receipt "S" is checked against the known statuses below.
        if (setting == "" || (purchase && string.Equals(setting, StandardBatchStatus, StringComparison.OrdinalIgnoreCase))) return sapDefault;
        // A value that names no known batch status falls back to the not-accessible status instead
        // of the default, so a mistyped setting never leaves a QC batch freely usable.
        return BatchStatusBySetting.ContainsKey(setting) ? setting : NotAccessibleBatchStatus;
    }

    // ------------------------------------------------------------------ Cost centers and projects
    /// <summary>Every cost center that may be posted against: unlocked and active.</summary>
    public IQueryable<CostCenterDto> GetCostCenters()
    {
        // The query stays deferred, so callers can filter or page it before it reaches the
        // database.
        return BookableCostCenters().Select(c => new CostCenterDto { Code = c.Code, Name = c.Name });
    }
    // ------------------------------------------------------------------ Projects
    /// <summary>
    /// Projects open for posting today; the status text and percent come from the project's
    /// status row and stay null when it has none.
    /// </summary>
    public IQueryable<InventoryTransactionProjectDto> GetProjects() =>
        from p in BookableProjects(DateTime.Today)
        join s in beasContext.ProjectStatuses.AsNoTracking() on p.Status equals s.StatusId into statuses
        from s in statuses.DefaultIfEmpty()
        select new InventoryTransactionProjectDto
        {
            Code = p.Code!,
            Name = p.Name,
            StatusText = s == null ? null : s.Description,
            StatusPercent = s == null ? null : s.PercentId
        };
    /// <summary>Projects that may be posted on the given day.</summary>
    private IQueryable<ProjectDB> BookableProjects(DateTime today) =>
        beasContext.Projects.AsNoTracking().Where(p => p.Locked == NotLockedFlag && p.Active == "Y"
            && (p.ValidFrom == null || p.ValidFrom <= today) && (p.ValidTo == null || p.ValidTo >= today));
    /// <summary>
    /// Cost centers have no validity window, unlike projects, which also check ValidFrom and
    /// ValidTo against the given day.
    /// </summary>
    private IQueryable<CostCenterDB> BookableCostCenters() =>
        beasContext.CostCenters.AsNoTracking().Where(c => c.Locked == NotLockedFlag && c.Active == "Y");
    // ------------------------------------------------------------------ Goods issue

    public Task<InventoryTransactionResultDto> CreateGoodsIssueAsync(
        GoodsIssueRequestDto request,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        GoodsIssueLineRequestDto line = new()
        {
            ItemCode = request.ItemCode,
            ItemDescription = request.ItemDescription,
            Version = request.Version,
            WarehouseCode = request.WarehouseCode,
            BinCode = request.BinCode,
            BatchNumber = request.BatchNumber,
            Quantity = request.Quantity,
            ProjectCode = request.ProjectCode,
            CostCenter = request.CostCenter,
            Notes = request.Notes
        };
        TransactionOrigin origin = new(request.TransactionType, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId);
        // A missing user-field map becomes an empty one so later code can enumerate it without a
        // null check.
        DocumentHeader header = new(request.DocumentDate, request.Reference, request.EntryReason, request.UserFields ?? new Dictionary<string, string>());
        return PostSharedOriginIssueAsync(header, origin, [line], GoodsIssueScreen, ct);
    }

    /// <inheritdoc cref="CreateGoodsIssueAsync"/>
    public Task<InventoryTransactionResultDto> CreateMultipleGoodsIssueAsync(
        MultipleGoodsIssueRequestDto request,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        TransactionOrigin origin = new(request.TransactionType, request.WorkOrderId, request.WorkOrderPositionId, request.BomLineId);
        // The multi-line request carries no entry reason or user fields, so both are passed as
        // null.
        DocumentHeader header = new(request.DocumentDate, request.Reference, null, null);
        // A null line list becomes empty, and RefuseHeader then sees a count of zero.
        return PostSharedOriginIssueAsync(header, origin, request.Lines ?? [], MultipleGoodsIssueScreen, ct);
    }

    /// <inheritdoc cref="CreateGoodsIssueAsync"/>
    public async Task<InventoryTransactionResultDto> CreateWorkOrderMaterialGoodsIssueAsync(
        WorkOrderMaterialGoodsIssueRequestDto request,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Same header refusals as CreateGoodsIssueAsync: this operation writes the same SAP columns.
        DocumentHeader header = new(request.DocumentDate, request.Reference, request.Comments, null);
        // The header is refused before the work order is resolved, so a bad header never costs a
        // database round trip.
        InventoryTransactionResultDto? headerRefusal = RefuseHeader(header, request.Lines.Count);
        if (headerRefusal != null) return headerRefusal;

        // The origin is always a work-order issue here; the BOM line comes from each line rather
        // than from the header.
        TransactionOrigin origin = new(WorkOrderTransactionType, request.WorkOrderId, request.WorkOrderPositionId, null);
        Resolution<TransactionContext> context = await ResolveContextAsync(origin, ct);
        if (context.Refusal != null)
        {
            return context.Refusal;
        }

        // The request names only ids, so each distinct line's material item is looked up once.
        // An id without a material item is refused.
        Dictionary<int, string?> materialItems = new();
        List<IssueLine> issueLines = new(request.Lines.Count);
        foreach (WorkOrderMaterialGoodsIssueLineDto line in request.Lines)
        {
            // The cache also keeps null results, so a repeated id without a material item is
            // looked up only once before the refusal.
            if (!materialItems.TryGetValue(line.BomLineId, out string? materialItemCode))
            {
                materialItemCode = await ResolveOriginItemCodeAsync(request.WorkOrderId, request.WorkOrderPositionId, line.BomLineId, ct);
                materialItems[line.BomLineId] = materialItemCode;
            }

            if (materialItemCode == null)
            {
                // The first line without a material item refuses the whole request; nothing is
                // posted for the earlier lines.
                return Refuse(
                    "INVENTORY_TRANSACTIONS.REFUSED_MATERIAL_NOT_FOUND",
                    $"{request.WorkOrderId}/{request.WorkOrderPositionId}/{line.BomLineId}");
            }

            // Each line reserves against its own BOM line, so lines of one request can draw on
            // different reservations of the same position.
            issueLines.Add(new IssueLine(line, new BeasBusiness.Models.Reservation.WorkOrderReservationOwner(request.WorkOrderId, request.WorkOrderPositionId, line.BomLineId), materialItemCode));
        }

        return await PostGoodsIssueAsync(header, WorkOrderTransactionType, issueLines, WorkOrderMaterialIssueScreen, ct);
    }

    // ------------------------------------------------------------------ Shared lifecycle

    /// <summary>
    /// Refuses a bad header or origin, then posts the lines as a goods issue for the resolved origin.
    /// </summary>
    private async Task<InventoryTransactionResultDto> PostSharedOriginIssueAsync(DocumentHeader header, TransactionOrigin origin, IReadOnlyList<GoodsIssueLineRequestDto> lines, string screen, CancellationToken ct)
    {
        // The same refusal order as the work-order material issue applies here: header first, then
        // origin.
        InventoryTransactionResultDto? headerRefusal = RefuseHeader(header, lines.Count);
        if (headerRefusal != null) return headerRefusal;
        Resolution<TransactionContext> context = await ResolveContextAsync(origin, ct);
        // The context value is read only after the refusal check, which is why the null-forgiving
        // operator below holds.
        if (context.Refusal != null) return context.Refusal;
        TransactionContext transaction = context.Value!;
        // Every line shares the origin's work-order owner and material item, unlike the work-order
        // material issue, where each line resolves its own.
        List<IssueLine> issueLines = lines.Select(line => new IssueLine(line, transaction.WorkOrder, transaction.MaterialItemCode)).ToList();
        return await PostGoodsIssueAsync(header, transaction.Type, issueLines, screen, ct);
    }

    /// <summary><c>DocumentKind</c> of a posted stock transfer.</summary>
    private const string StockTransferDocument = "stock transfer";
}
