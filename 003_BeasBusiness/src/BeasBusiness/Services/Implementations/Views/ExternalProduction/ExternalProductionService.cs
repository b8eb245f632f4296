/*
 * Lists the external operations of work orders for a screen, and orders one of them from its
 * supplier as a purchase order or draft through the SAP Service Layer. LoadExternalProductionAsync
 * materializes operation rows from BuildQuery and drops flagged ones. ToLinesAsync then enriches
 * each row from batched lookups of ordered quantities, assigned material, purchase items, supplier
 * names and external warehouses, before the lines are filtered, summarized, sorted and paged.
 * OrderAsync re-reads one operation through that same listing path, re-validates the request
 * against it and the database, posts the document and recomputes the quantities. The injected
 * context, client and logger are the only state the methods share.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.ExternalProduction;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.ExternalProduction;

public partial class ExternalProductionService : IExternalProductionRepository
{
    /// <summary>
    /// Every read in the class goes through this context, with no tracking, so nothing is ever
    /// saved through it.
    /// </summary>
    private readonly BeasDbContext context;
    /// <summary>
    /// Read only through SapClient, so a missing client fails when an order is posted, not when the
    /// service is built.
    /// </summary>
    private readonly ISapServiceLayerClient sapClient;
    private readonly ILogger<ExternalProductionService> logger;

    // Batch size for the `ItemCode IN (...)` / work order lookups.
    private const int LookupBatchSize = 500;

    // U_beas_type of a purchase document created for an external operation.
    private const string ExternalProductionDocumentType = "PS";

    /// <summary>
    /// Stores the dependencies without checking them; listing works even if the SAP client is
    /// absent.
    /// </summary>
    public ExternalProductionService(BeasDbContext context, ISapServiceLayerClient sapClient, ILogger<ExternalProductionService> logger)
    {
        this.context = context;
        this.sapClient = sapClient;
        this.logger = logger;
    }

    public async Task<ExternalProductionResult> LoadExternalProductionAsync(ExternalProductionRequest request, CancellationToken cancellationToken = default)
    {
        // Normalize runs before the query is built and before paging, so Page and PageSize are
        // read only after it has adjusted them.
        ArgumentNullException.ThrowIfNull(request);
        request.Normalize();

        var rows = await BuildQuery(request).ToListAsync(cancellationToken);

        // Applied in memory after materialization: a row is dropped when the third character of
        // Flags is '1'; null or shorter flag strings keep the row.
        rows = rows.Where(r => !IsFlagSet(r.Flags, 3)).ToList();

        // Takes the first company row's main currency; null when the table is empty, in which case
        // a row without a currency gets a null Currency through FirstNonEmpty.
        var mainCurrency = await context.CompanyInfo.AsNoTracking().Select(c => c.MainCurrency).FirstOrDefaultAsync(cancellationToken);
        var lines = await ToLinesAsync(rows, mainCurrency, cancellationToken);

        // The shortage filter runs before the summary and TotalCount, so both describe only the
        // unfinished lines when it is set.
        if (request.OnlyShortage)
        {
            lines = lines.Where(l => !l.IsFullyOrdered).ToList();
        }

        var summary = Summarize(lines);
        // The summary covers all filtered lines, and only the result list is paged; for example
        // Page 3 with PageSize 50 skips 100 sorted lines and takes the next 50.
        var paged = Sort(lines, request.Sort).Skip((request.Page - 1) * request.PageSize).Take(request.PageSize).ToList();

        return new ExternalProductionResult
        {
            Results = paged,
            Summary = summary,
            TotalCount = lines.Count,
            Page = request.Page,
            PageSize = request.PageSize
        };
    }

    /// <summary>
    /// Collects the keys of all rows first, runs each lookup once (batched), and then maps rows in
    /// memory, so the number of queries grows with batches rather than with rows.
    /// </summary>
    private async Task<List<ExternalProductionLineDto>> ToLinesAsync(List<OperationRow> rows, string mainCurrency, CancellationToken ct)
    {
        // With no rows there is nothing to look up, so the empty result skips every database round
        // trip.
        if (rows.Count == 0)
        {
            return new List<ExternalProductionLineDto>();
        }

        // The distinct work order ids drive both per-operation lookups, which return data for all
        // operations of those work orders.
        var workOrderIds = rows.Select(r => r.WorkOrderId).Distinct().ToList();

        // Codes are trimmed and blanks dropped so no empty code reaches an IN list; the lookup
        // dictionaries are keyed by trimmed codes to match.
        var itemCodes = rows.Select(r => (r.PurchaseItemCode ?? "").Trim()).Where(c => c.Length > 0).Distinct().ToList();
        var supplierCodes = rows.Select(r => (r.SupplierCode ?? "").Trim()).Where(c => c.Length > 0).Distinct().ToList();

        var orderedByOperation = await OrderedQuantitiesAsync(workOrderIds, ct);

        var operationsWithAssignedMaterial = await OperationsWithAssignedMaterialAsync(workOrderIds, ct);

        var items = await PurchaseItemsAsync(itemCodes, ct);
        var supplierNames = await SupplierNamesAsync(supplierCodes, ct);
        // External warehouses are those with BeasLocked "E"; a null branch becomes 0, the same
        // value ResolveWarehouse uses for a row without a branch.
        var externalWarehouses = await context.Warehouses.AsNoTracking().Where(w => w.BeasLocked == "E").Select(w => new ExternalWarehouse(w.WhsCode, w.BPLid ?? 0, w.BeasCardCode)).ToListAsync(ct);

        // A missing lookup entry never fails a row: the item and supplier name become null, the
        // ordered quantity 0 and the material flag false.
        return rows.Select(row =>
        {
            var purchaseItemCode = (row.PurchaseItemCode ?? "").Trim();
            var supplierCode = (row.SupplierCode ?? "").Trim();
            var key = new OperationKey(row.WorkOrderId, row.WorkOrderPositionId, row.OperationId);

            var item = purchaseItemCode.Length == 0 ? null : items.GetValueOrDefault(purchaseItemCode);
            var supplierName = supplierCode.Length == 0 ? null : supplierNames.GetValueOrDefault(supplierCode);
            var ordered = orderedByOperation.GetValueOrDefault(key);
            var hasAssignedMaterial = operationsWithAssignedMaterial.Contains(key);
            var warehouse = ResolveWarehouse(row, item?.DefaultWarehouse, supplierCode, externalWarehouses);

            return ToLine(row, mainCurrency, purchaseItemCode, supplierCode, item, supplierName, ordered, hasAssignedMaterial, warehouse);
        }).ToList();
    }

    /// <summary>
    /// Maps one shop-floor row to a line, enriched with the purchase item and the
    /// supplier. A row with no supplier or no purchase item carries a
    /// <see cref="ExternalProductionLineDto.BlockedReasonKey"/>.
    /// </summary>
    private static ExternalProductionLineDto ToLine(OperationRow row, string mainCurrency, string purchaseItem, string supplier, PurchaseItem? item, string? supplierName, decimal ordered, bool hasAssignedMaterial, string? warehouse)
    {
        // The confirmation factor defaults to 1.
        var unitFactor = row.ConfirmFactor is null or 0m ? 1m : row.ConfirmFactor.Value;

        var plannedQuantity = row.PositionQuantity / unitFactor;

        var (description, longDescription) = SplitText(row.OperationText);

        // Worked example: PositionQuantity 120 with ConfirmFactor 12 gives PlannedQuantity 10;
        // with 4 ordered, OpenQuantity is 6 and IsFullyOrdered false, while 12 ordered gives
        // OpenQuantity 0 and IsFullyOrdered true. A null or zero factor counts as 1, so the
        // division never divides by zero.
        return new ExternalProductionLineDto
        {
            WorkOrderId = row.WorkOrderId,
            WorkOrderPositionId = row.WorkOrderPositionId,
            OperationId = row.OperationId,
            SortId = row.SortId,

            SalesOrder = Clean(row.SalesOrder),
            ProducedItemCode = Clean(row.ProducedItemCode),
            ProducedItemDescription = row.ProducedItemDescription,
            ProjectCode = Clean(row.ProjectCode),
            BranchId = row.BranchId,

            ResourceId = Clean(row.ResourceId),
            OperationType = Clean(row.OperationType),
            Description = description,
            LongDescription = longDescription,
            QualityControlId = Clean(row.QualityControlId),

            HasAssignedMaterial = hasAssignedMaterial,

            SupplierCode = supplier.Length == 0 ? null : supplier,
            SupplierName = supplierName,

            PurchaseItemCode = purchaseItem.Length == 0 ? null : purchaseItem,
            PurchaseItemName = item?.ItemName,

            PlannedQuantity = plannedQuantity,
            OrderedQuantity = ordered,
            OpenQuantity = Math.Max(0m, plannedQuantity - ordered),
            IsFullyOrdered = ordered >= plannedQuantity,

            Unit = FirstNonEmpty(row.ConfirmUnit, item?.InventoryUoMCode),
            UnitFactor = unitFactor,

            // The price unit defaults to 1.
            Price = row.Price ?? 0m,
            PricePer = row.PricePer is null or 0m ? 1m : row.PricePer.Value,
            Currency = FirstNonEmpty(row.Currency, mainCurrency),

            MinimumPrice = row.MinimumPrice ?? 0m,
            ShippingPrice = row.ShippingPrice ?? 0m,
            ShippingPricePer = row.ShippingPricePer ?? 0,

            DeliveryDate = row.DeliveryDate,
            WarehouseCode = warehouse,

            BlockedReasonKey = BlockedReason(supplier, purchaseItem, item != null)
        };
    }

    /// <summary>
    /// Ordered quantity per operation: the ordered quantities minus the returned
    /// quantities, read in batches of work orders.
    /// </summary>
    private async Task<Dictionary<OperationKey, decimal>> OrderedQuantitiesAsync(List<int> workOrderIds, CancellationToken ct)
    {
        // One dictionary accumulates across all batches; an operation with no purchase documents
        // has no entry and reads as 0 later.
        var result = new Dictionary<OperationKey, decimal>();

        // Batches split by work order, so all parts of one operation key arrive in the same batch.
        foreach (var batch in workOrderIds.Chunk(LookupBatchSize))
        {
            foreach (var part in await OrderedByOperation(context, batch).ToListAsync(ct))
            {
                var key = new OperationKey(part.WorkOrderId, part.PositionId, part.OperationId);
                // Several parts for the same operation add up rather than overwrite each other.
                result[key] = result.GetValueOrDefault(key) + part.Quantity;
            }

            foreach (var part in await ReturnedByOperation(context, batch).ToListAsync(ct))
            {
                var key = new OperationKey(part.WorkOrderId, part.PositionId, part.OperationId);
                // Returns are subtracted from whatever is there, so an operation with only returns
                // ends up negative; for example 10 ordered and 3 returned give 7.
                result[key] = result.GetValueOrDefault(key) - part.Quantity;
            }
        }

        return result;
    }

    /// <summary>
    /// The operations that have material assigned on the work order, read in batches
    /// of work orders.
    /// </summary>
    private async Task<HashSet<OperationKey>> OperationsWithAssignedMaterialAsync(List<int> workOrderIds, CancellationToken ct)
    {
        // The set keeps each operation once however many material parts point at it; only
        // membership is used.
        var result = new HashSet<OperationKey>();

        foreach (var batch in workOrderIds.Chunk(LookupBatchSize))
        {
            foreach (var part in await AssignedMaterialOperations(context, batch).ToListAsync(ct))
            {
                result.Add(new OperationKey(part.WorkOrderId, part.PositionId, part.OperationId));
            }
        }

        return result;
    }

    /// <summary>
    /// Looks items up in chunks of LookupBatchSize codes, matching the stored code against the
    /// trimmed codes collected from the rows.
    /// </summary>
    private async Task<Dictionary<string, PurchaseItem>> PurchaseItemsAsync(List<string> itemCodes, CancellationToken ct)
    {
        var items = new List<PurchaseItem>();
        foreach (var batch in itemCodes.Chunk(LookupBatchSize))
        {
            var found = await context.Items.AsNoTracking()
                .Where(i => batch.Contains(i.ItemCode))
                .Select(i => new PurchaseItem(i.ItemCode, i.ItemName, i.InventoryUoMCode, i.DefaultWarehouse))
                .ToListAsync(ct);

            items.AddRange(found);
        }
        // Codes that coincide after trimming keep the first item found, so the dictionary build
        // cannot fail on a duplicate key.
        return items.GroupBy(i => Clean(i.ItemCode)).ToDictionary(g => g.Key, g => g.First());
    }

    /// <summary>
    /// Same batching as PurchaseItemsAsync, returning the card name for each business partner
    /// found.
    /// </summary>
    private async Task<Dictionary<string, string>> SupplierNamesAsync(List<string> supplierCodes, CancellationToken ct)
    {
        var partners = new List<(string? CardCode, string? CardName)>();
        foreach (var batch in supplierCodes.Chunk(LookupBatchSize))
        {
            var found = await context.BusinessPartners.AsNoTracking()
                .Where(p => batch.Contains(p.CardCode))
                .Select(p => new { p.CardCode, p.CardName })
                .ToListAsync(ct);

            partners.AddRange(found.Select(p => ((string?)p.CardCode, (string?)p.CardName)));
        }
        // Keyed by trimmed card code; when trimmed codes coincide the first partner's name wins.
        return partners.GroupBy(p => Clean(p.CardCode)).ToDictionary(g => g.Key, g => g.First().CardName!);
    }

    /// <summary>
    /// The warehouse the external material is expected in: the operation's own
    /// warehouse, else (a supplier is already chosen) the branch's external warehouse
    /// owned by that supplier, else a branch's external warehouse owned by nobody, else
    /// the item's default warehouse, then the position's own warehouse.
    /// </summary>
    private static string? ResolveWarehouse(OperationRow row, string? itemDefault, string supplier, List<ExternalWarehouse> externalWarehouses)
    {
        // An explicit warehouse on the operation beats every fallback below.
        var operationWarehouse = Clean(row.OperationWarehouse);
        if (operationWarehouse.Length > 0)
        {
            return operationWarehouse;
        }

        // A row without a branch is matched to warehouses whose branch was stored as null, both
        // read as 0.
        var branch = row.BranchId ?? 0;
        // Sorting by code, ignoring case, makes the pick deterministic when several external
        // warehouses fit.
        var inBranch = externalWarehouses.Where(w => w.BranchId == branch).OrderBy(w => w.Code, StringComparer.OrdinalIgnoreCase).ToList();

        if (supplier.Length > 0)
        {
            // Owner codes are trimmed and compared ignoring case against the already trimmed
            // supplier code.
            var ofSupplier = inBranch.FirstOrDefault(w => string.Equals(Clean(w.CardCode), supplier, StringComparison.OrdinalIgnoreCase))?.Code;
            if (!string.IsNullOrWhiteSpace(ofSupplier))
            {
                return ofSupplier.Trim();
            }
        }

        var unowned = inBranch.FirstOrDefault(w => string.IsNullOrWhiteSpace(w.CardCode))?.Code;

        // FirstNonEmpty trims each candidate and returns null when all are blank; for example with
        // no unowned warehouse and no item default, the position warehouse is used.
        return FirstNonEmpty(unowned, itemDefault, row.PositionWarehouse);
    }

    /// <summary>
    /// Why the operation cannot be ordered from the supplier; null when it can.
    /// </summary>
    private static string? BlockedReason(string supplier, string purchaseItem, bool itemExists)
    {
        // The order of checks decides which key is reported: a missing supplier wins over a
        // missing item, and a missing item code over an unknown one.
        if (supplier.Length == 0)
        {
            return "EXTERNAL_PRODUCTION.BLOCKED_NO_SUPPLIER";
        }
        if (purchaseItem.Length == 0)
        {
            return "EXTERNAL_PRODUCTION.BLOCKED_NO_ITEM";
        }
        if (!itemExists)
        {
            return "EXTERNAL_PRODUCTION.BLOCKED_UNKNOWN_ITEM";
        }

        return null;
    }

    /// <summary>
    /// The counts can overlap: NotOrderable is independent of the quantity states, and a line with
    /// PlannedQuantity 0 and nothing ordered counts as both NotOrdered and FullyOrdered, since 0
    /// &gt;= 0.
    /// </summary>
    private static ExternalProductionSummary Summarize(List<ExternalProductionLineDto> lines)
    {
        return new ExternalProductionSummary
        {
            TotalOperations = lines.Count,
            NotOrdered = lines.Count(l => l.OrderedQuantity <= 0m),
            PartiallyOrdered = lines.Count(l => l.OrderedQuantity > 0m && !l.IsFullyOrdered),
            FullyOrdered = lines.Count(l => l.IsFullyOrdered),
            NotOrderable = lines.Count(l => l.BlockedReasonKey != null)
        };
    }

    /// <summary>
    /// Without criteria, lines sort by work order, position and SortId, falling back to OperationId
    /// where SortId is null.
    /// </summary>
    private static IEnumerable<ExternalProductionLineDto> Sort(List<ExternalProductionLineDto> lines, List<BeasBusiness.Others.Shared.GridSort>? sort)
    {
        if (sort == null || sort.Count == 0)
        {
            return lines
                .OrderBy(l => l.WorkOrderId)
                .ThenBy(l => l.WorkOrderPositionId)
                .ThenBy(l => l.SortId ?? l.OperationId);
        }

        // The first criterion starts the ordering and each later one only breaks ties of the
        // previous ones.
        IOrderedEnumerable<ExternalProductionLineDto>? ordered = null;
        foreach (var gs in sort)
        {
            var key = SortKey(gs.Selector);
            var desc = gs.Desc;
            ordered = ordered == null
                ? (desc ? lines.OrderByDescending(key) : lines.OrderBy(key))
                : (desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
        }

        // The fallback only matters if no criterion produced an ordering.
        return ordered ?? (IEnumerable<ExternalProductionLineDto>)lines;
    }

    /// <summary>
    /// Accepts camelCase or PascalCase names; an unknown field sorts by WorkOrderId. Keys are boxed
    /// as object and compared with the default comparer, and null values sort first when ascending.
    /// </summary>
    private static Func<ExternalProductionLineDto, object?> SortKey(string field) => field switch
    {
        "workOrderId" or "WorkOrderId" => l => l.WorkOrderId,
        "workOrderPositionId" or "WorkOrderPositionId" => l => l.WorkOrderPositionId,
        "operationId" or "OperationId" => l => l.OperationId,
        "salesOrder" or "SalesOrder" => l => l.SalesOrder,
        "producedItemCode" or "ProducedItemCode" => l => l.ProducedItemCode,
        "supplierCode" or "SupplierCode" => l => l.SupplierCode,
        "purchaseItemCode" or "PurchaseItemCode" => l => l.PurchaseItemCode,
        "plannedQuantity" or "PlannedQuantity" => l => l.PlannedQuantity,
        "orderedQuantity" or "OrderedQuantity" => l => l.OrderedQuantity,
        "openQuantity" or "OpenQuantity" => l => l.OpenQuantity,
        "deliveryDate" or "DeliveryDate" => l => l.DeliveryDate,
        _ => l => l.WorkOrderId
    };

    /// <summary>
    /// Splits the operation text into the description and the long description; the
    /// first line break starts the long description.
    /// </summary>
    private static (string? Description, string? LongDescription) SplitText(string? text)
    {
        // Null and whitespace-only text both give (null, null).
        var value = (text ?? "").Trim();
        if (value.Length == 0)
        {
            return (null, null);
        }

        // The first CR or LF splits the text; because the value was trimmed, it cannot start with
        // a line break, so the description is never empty here.
        var breakIndex = value.IndexOfAny(new[] { '\r', '\n' });
        if (breakIndex >= 0)
        {
            var description = value[..breakIndex].Trim();
            // Trimming drops the break itself and any blank lines after it; for example
            // "Paint\r\n\r\nBlue" becomes ("Paint", "Blue").
            var longDescription = value[breakIndex..].Trim();
            return (description, longDescription.Length == 0 ? null : longDescription);
        }

        return (value, null);
    }

    /// <summary>
    /// Whether the flag character at the 1-based position is '1'.
    /// </summary>
    private static bool IsFlagSet(string? flags, int position)
    {
        // Example: "001" with position 3 is true, "01" is false because it is shorter than the
        // position, and null is false.
        return flags != null && flags.Length >= position && flags[position - 1] == '1';
    }

    /// <summary>
    /// Null becomes the empty string, so callers can test Length without a null check.
    /// </summary>
    private static string Clean(string? value) => (value ?? "").Trim();

    /// <summary>
    /// Returns the first candidate that is not blank, already trimmed, or null when there is none.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] candidates) =>
        candidates.Select(Clean).FirstOrDefault(c => c.Length > 0);

    /// <summary>
    /// Fails at the moment of ordering when no client was injected.
    /// </summary>
    private ISapServiceLayerClient SapClient => sapClient ?? throw new InvalidOperationException("SAP client not available.");

    // Marker written to U_beas_fpq on the purchase line of an external operation.
    private const decimal ExternalOperationMarker = -1m;

    // SAP object type of a purchase order, used for a draft.
    private const int PurchaseOrderObjectType = 22;

    /// <summary>
    /// Ordered quantity of one operation: the purchase-order quantities minus the
    /// purchase-return quantities of non-canceled documents.
    /// </summary>
    private async Task<decimal> OrderedQuantityAsync(int workOrderId, int positionId, int operationId, CancellationToken ct)
    {
        // Only lines linked to this exact work order, position and operation count, and only when
        // their WoProduceQuantity is negative; canceled documents ("Y") are skipped and null
        // quantities count as 0.
        var issued = await context.PurchaseOrderLines.AsNoTracking()
            .Join(context.PurchaseOrders.AsNoTracking(), line => line.DocEntry, document => document.DocEntry, (line, document) => new { line, document })
            .Where(x => x.document.Canceled != "Y" && x.line.WoId == workOrderId && x.line.WoPosId == positionId && x.line.WoOperationId == operationId && (x.line.WoProduceQuantity ?? 0m) < 0m)
            .SumAsync(x => x.line.Quantity ?? 0m, ct);

        // Returns use the same filter, so the result is the net quantity and can go below zero.
        var returned = await context.PurchaseReturnLines.AsNoTracking()
            .Join(context.PurchaseReturns.AsNoTracking(), line => line.DocEntry, document => document.DocEntry, (line, document) => new { line, document })
            .Where(x => x.document.Canceled != "Y" && x.line.WoId == workOrderId && x.line.WoPosId == positionId && x.line.WoOperationId == operationId && (x.line.WoProduceQuantity ?? 0m) < 0m)
            .SumAsync(x => x.line.Quantity ?? 0m, ct);

        // Example: 15 issued and 5 returned give 10.
        return issued - returned;
    }

    /// <summary>
    /// Orders an external operation from its supplier as a purchase order (or a draft)
    /// through the Service Layer.
    ///
    /// The operation is re-read server-side and the quantity, supplier, item, warehouse
    /// and posting period are re-checked here; every refusal surfaces as a stable
    /// reason key the client renders.
    /// </summary>
    public async Task<ExternalProductionOrderResultDto> OrderAsync(int workOrderId, int workOrderPositionId, int operationId, ExternalProductionOrderRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The operation goes through the full listing pipeline, including the flag filter, so the
        // checks below use the same values the screen showed.
        var operation = await LoadOneAsync(workOrderId, workOrderPositionId, operationId, cancellationToken);
        if (operation == null)
        {
            // A path that the listing does not return, including one dropped by the flag filter,
            // is refused as not external, with the path as the detail.
            return Refuse("EXTERNAL_PRODUCTION.REFUSED_NOT_EXTERNAL", $"{workOrderId}/{workOrderPositionId}/{operationId}");
        }
        if (operation.BlockedReasonKey != null)
        {
            // A line that the listing marked as blocked is refused with the same key it showed.
            return Refuse(operation.BlockedReasonKey, operation.PurchaseItemCode ?? "");
        }

        if (request.Quantity <= 0m)
        {
            return Refuse("EXTERNAL_PRODUCTION.REFUSED_QUANTITY", request.Quantity.ToString());
        }

        // A non-blank request value overrides the operation's, and a blank one falls back to it;
        // each resolved value is trimmed.
        var supplier = FirstNonEmpty(request.SupplierCode, operation.SupplierCode) ?? "";
        if (supplier.Length == 0)
        {
            return Refuse("EXTERNAL_PRODUCTION.BLOCKED_NO_SUPPLIER", "");
        }

        var purchaseItem = FirstNonEmpty(request.PurchaseItemCode, operation.PurchaseItemCode) ?? "";
        if (purchaseItem.Length == 0)
        {
            return Refuse("EXTERNAL_PRODUCTION.BLOCKED_NO_ITEM", "");
        }

        // The item and supplier are checked by exact code against the database, because request
        // values may differ from what the listing resolved.
        if (!await context.Items.AsNoTracking().AnyAsync(i => i.ItemCode == purchaseItem, cancellationToken))
        {
            return Refuse("EXTERNAL_PRODUCTION.BLOCKED_UNKNOWN_ITEM", purchaseItem);
        }

        if (!await context.BusinessPartners.AsNoTracking().AnyAsync(p => p.CardCode == supplier, cancellationToken))
        {
            return Refuse("EXTERNAL_PRODUCTION.REFUSED_UNKNOWN_SUPPLIER", supplier);
        }

        // Same override rule as the supplier; the purchase item is reported as the detail.
        var warehouse = FirstNonEmpty(request.WarehouseCode, operation.WarehouseCode) ?? "";
        if (warehouse.Length == 0)
        {
            return Refuse("EXTERNAL_PRODUCTION.REFUSED_NO_WAREHOUSE", purchaseItem);
        }

        // Without a document date, today's server date is used, with the time part dropped.
        var documentDate = (request.DocumentDate ?? DateTime.Today).Date;
        // The delivery date falls back from the request to the operation and then to the document
        // date.
        var deliveryDate = (request.DeliveryDate ?? operation.DeliveryDate ?? documentDate).Date;
        // The delivery date never precedes the document date.
        if (deliveryDate < documentDate)
        {
            deliveryDate = documentDate;
        }

        // The document date must fall inside an open posting period before anything is posted.
        if (!await IsPostingPeriodOpenAsync(documentDate, cancellationToken))
        {
            return Refuse("EXTERNAL_PRODUCTION.REFUSED_PERIOD_CLOSED", documentDate.ToString("yyyy-MM-dd"));
        }

        // The factor comes from the request unless that is null or 0, then from the operation, and
        // 1 if that is 0 too; for example request null and operation 12 give 12.
        var unitFactor = request.UnitFactor is null or 0m ? (operation.UnitFactor == 0m ? 1m : operation.UnitFactor) : request.UnitFactor.Value;
        // The provider name decides which set of user-field names the link and pack count are
        // written to.
        var isHana = SapWorkOrderLink.UsesHanaNames(context.Database.ProviderName);

        var line = new SapPurchaseOrderLineDto
        {
            ItemCode = purchaseItem,
            ItemDescription = FirstNonEmpty(request.Description, operation.Description),
            Quantity = request.Quantity,

            UnitPrice = request.Price ?? operation.Price,
            Currency = FirstNonEmpty(request.Currency, operation.Currency),
            WarehouseCode = warehouse,
            MeasureUnit = FirstNonEmpty(request.Unit, operation.Unit),
            ProjectCode = FirstNonEmpty(request.ProjectCode, operation.ProjectCode),
            ShipDate = deliveryDate.ToString("yyyy-MM-dd"),
            U_beas_fpq = ExternalOperationMarker,

            // The pack count goes into the field name of the active database.
            U_anz_pack = isHana ? null : unitFactor,
            U_beas_anz_pack = isHana ? unitFactor : null
        };

        // Writes the work order, position and operation link onto the line using the field names
        // of the detected database.
        SapWorkOrderLink.Apply(line, workOrderId, workOrderPositionId, operationId, isHana);

        // DocObjectCode is set to the purchase order type only for a draft; a real purchase order
        // leaves it null.
        var payload = new SapPurchaseOrderDto
        {
            CardCode = supplier,
            DocDate = documentDate.ToString("yyyy-MM-dd"),
            DocDueDate = deliveryDate.ToString("yyyy-MM-dd"),
            DocCurrency = FirstNonEmpty(request.Currency, operation.Currency),

            U_beas_type = ExternalProductionDocumentType,

            DocObjectCode = request.AsDraft ? PurchaseOrderObjectType : null,

            DocumentLines = new List<SapPurchaseOrderLineDto> { line }
        };

        var resource = request.AsDraft ? "Drafts" : "PurchaseOrders";

        // The using statement disposes the returned JSON document when the method ends, after both
        // DocEntry and DocNum have been read from it.
        using var created = await SapClient.PostAndReadAsync(resource, payload);

        // Without an integer DocEntry the post may still have created a document, so this throws
        // instead of returning a refusal.
        var documentEntry = ReadInt(created, "DocEntry");
        if (documentEntry is not int entry)
        {
            throw new InvalidOperationException($"SAP accepted the {resource} document but returned no DocEntry; it may exist without being reported here.");
        }

        logger.LogInformation("Ordered {Quantity} {Unit} of {ItemCode} from {Supplier} for external operation {WorkOrderId}/{PositionId}/{OperationId} as {Resource} {DocumentEntry}",
            request.Quantity, payload.DocumentLines[0].MeasureUnit, purchaseItem, supplier, workOrderId, workOrderPositionId, operationId, resource, documentEntry);

        // A draft leaves the listing's ordered quantity unchanged; a purchase order re-sums the
        // purchase tables after the post. Open quantity is then planned minus ordered, never below
        // zero.
        var ordered = request.AsDraft ? operation.OrderedQuantity : await OrderedQuantityAsync(workOrderId, workOrderPositionId, operationId, cancellationToken);

        return new ExternalProductionOrderResultDto
        {
            Ordered = true,
            DocumentEntry = documentEntry,
            DocumentNumber = ReadInt(created, "DocNum"),
            IsDraft = request.AsDraft,
            Quantity = request.Quantity,
            SupplierCode = supplier,

            OrderedQuantity = ordered,
            OpenQuantity = Math.Max(0m, operation.PlannedQuantity - ordered)
        };
    }

    /// <summary>
    /// Re-reads one operation over the same listing query the screen uses
    /// (<see cref="BuildQuery"/>), addressed by work order, position and operation;
    /// null when that path matches no external operation.
    /// </summary>
    private async Task<ExternalProductionLineDto?> LoadOneAsync(int workOrderId, int workOrderPositionId, int operationId, CancellationToken ct)
    {
        // Filters the listing by all three ids; only the first result is used.
        var request = new ExternalProductionRequest
        {
            WorkOrderId = workOrderId,
            WorkOrderPositionId = workOrderPositionId,
            OperationId = operationId,
            PageSize = 2
        };

        // The request goes through the same Normalize, flag filter, enrichment and paging as the
        // screen listing.
        var result = await LoadExternalProductionAsync(request, ct);
        return result.Results.FirstOrDefault();
    }

    /// <summary>
    /// Whether the date falls into a posting period that is not locked ('Y') and whose
    /// posting, due and tax date ranges all include it.
    /// </summary>
    private async Task<bool> IsPostingPeriodOpenAsync(DateTime date, CancellationToken ct)
    {
        // One matching period is enough; every one of the three date ranges must include the date,
        // bounds included.
        return await context.PostingPeriods.AsNoTracking()
            .Where(p => p.PeriodStatus != "Y"
                && p.PostingDateFrom <= date && p.PostingDateTo >= date
                && p.DueDateFrom <= date && p.DueDateTo >= date
                && p.TaxDateFrom <= date && p.TaxDateTo >= date)
            .AnyAsync(ct);
    }

    /// <summary>
    /// Refusals are returned, not thrown, so the caller can show the reason key and its detail.
    /// </summary>
    private static ExternalProductionOrderResultDto Refuse(string reasonKey, string detail) =>
        new()
        {
            Ordered = false,
            ReasonKey = reasonKey,
            ReasonDetail = detail
        };

    /// <summary>
    /// Null when the property is missing or not a 32-bit integer, for example a string value or a
    /// number too large.
    /// </summary>
    private static int? ReadInt(JsonDocument document, string property)
    {
        return document.RootElement.TryGetProperty(property, out var t) && t.TryGetInt32(out var v) ? v : null;
    }

    /// <summary>
    /// Value equality over the three ids lets it serve as the dictionary and set key that joins the
    /// lookups to the rows.
    /// </summary>
    private readonly record struct OperationKey(int WorkOrderId, int PositionId, int OperationId);

    /// <summary>
    /// Row shape of the per-operation quantity and material queries; its fields fill OperationKey,
    /// and only Quantity is summed.
    /// </summary>
    internal sealed class OperationQuantity
    {
        public int WorkOrderId { get; init; }
        public int PositionId { get; init; }
        public int OperationId { get; init; }
        public decimal Quantity { get; init; }
    }

    /// <summary>
    /// Projection of an item with only the fields the lines and warehouse fallback need.
    /// </summary>
    private sealed record PurchaseItem(string ItemCode, string? ItemName, string? InventoryUoMCode, string? DefaultWarehouse);

    /// <summary>
    /// BranchId 0 stands for a warehouse without a branch; a blank CardCode marks a warehouse owned
    /// by no supplier.
    /// </summary>
    private sealed record ExternalWarehouse(string Code, int BranchId, string? CardCode);

    /// <summary>
    /// Raw operation row as read by BuildQuery; string fields are untrimmed, and every value is
    /// cleaned or defaulted in ToLine and ResolveWarehouse.
    /// </summary>
    private sealed class OperationRow
    {
        public int WorkOrderId { get; set; }
        public int WorkOrderPositionId { get; set; }
        public int OperationId { get; set; }
        public int? SortId { get; set; }
        public string? Flags { get; set; }
        public string? SalesOrder { get; set; }
        public string? ProducedItemCode { get; set; }
        public string? ProducedItemDescription { get; set; }
        public string? ProjectCode { get; set; }
        public int? BranchId { get; set; }
        public string? ResourceId { get; set; }
        public string? OperationType { get; set; }
        public string? OperationText { get; set; }
        public string? QualityControlId { get; set; }
        public string? SupplierCode { get; set; }
        public string? PurchaseItemCode { get; set; }
        public decimal? ConfirmFactor { get; set; }
        public string? ConfirmUnit { get; set; }
        public decimal? Price { get; set; }
        public decimal? PricePer { get; set; }
        public string? Currency { get; set; }
        public decimal? MinimumPrice { get; set; }
        public decimal? ShippingPrice { get; set; }
        public int? ShippingPricePer { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string? OperationWarehouse { get; set; }
        public string? PositionWarehouse { get; set; }
        /// <summary>
        /// Unlike the other numeric fields it is non-nullable, and ToLine divides it by the
        /// confirmation factor to get the planned quantity.
        /// </summary>
        public decimal PositionQuantity { get; set; }
    }
}
