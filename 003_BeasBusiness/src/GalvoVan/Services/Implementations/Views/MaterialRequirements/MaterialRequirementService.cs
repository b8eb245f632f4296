/*
 * Loads the material lines of work orders for a paged grid, together with stock and reservation
 * figures and a summary. LoadMaterialRequirementsAsync rejects a JSON CustomFilter and turns an
 * optional barcode into work order, position and BOM line IDs through ResolveBarcodeAsync. It then
 * runs the single EF Core query from BuildMaterialRequirementsQuery and loads all matching rows.
 * ProcessMaterialRequirements rounds quantities, derives open quantity, status and coverage in
 * memory and can merge lines per item, after which CalculateSummary counts the rows. Position,
 * shortage, status and grid filters, sorting and paging then run on the in-memory list, so the
 * summary covers every processed row, not only the page shown.
 */
using System.Data;
using BeasBusiness.Models.MaterialRequirement;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Data;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;

namespace BeasBusiness.Services.Implementations.Views.MaterialRequirements;

public partial class MaterialRequirementService : IMaterialRequirementRepository
{
    /// <summary>
    /// This service only reads from the context. Queries that load rows use AsNoTracking, and the
    /// reservation and warehouse lookups are summed inside the SQL rather than loaded as entities.
    /// </summary>
    private readonly BeasDbContext _context;
    /// <summary>
    /// Used only to log a barcode that resolves to nothing.
    /// </summary>
    private readonly ILogger<MaterialRequirementService> _logger;

    // Expression filter map for typed filtering (EF Core-compatible)
    private static readonly ExpressionFilterMap<MaterialRequirementLineDto> GridMap = new ExpressionFilterMap<MaterialRequirementLineDto>()
        .Text("itemCode", m => m.ItemCode)
        .Text("itemDescription", m => m.ItemDescription)
        .Text("workOrderNumber", m => m.WorkOrderNumber)
        .Text("positionText", m => m.PositionText)
        .Text("barcode", m => m.Barcode)
        .Text("warehouseCode", m => m.WarehouseCode)
        .Text("binCode", m => m.BinCode)
        .Text("customerCode", m => m.CustomerCode)
        .Text("customerName", m => m.CustomerName)
        .Text("projectCode", m => m.ProjectCode)
        .Text("branchName", m => m.BranchName)
        .Text("supplierCode", m => m.SupplierCode)
        .Text("drawingNumber", m => m.DrawingNumber)
        .Text("version", m => m.Version)
        .Text("shortVariant", m => m.ShortVariant)
        .Text("unitOfMeasure", m => m.UnitOfMeasure)
        .Text("operationDescription", m => m.OperationDescription)
        .Text("assemblyItemCode", m => m.AssemblyItemCode)
        .Text("assemblyItemName", m => m.AssemblyItemName)
        .Text("assemblyDrawingNumber", m => m.AssemblyDrawingNumber)
        .Text("purchaseUnitOfMeasure", m => m.PurchaseUnitOfMeasure)
        .Text("statusIcon", m => m.StatusIcon)
        .Text("customField1", m => m.CustomField1)
        .Text("customField2", m => m.CustomField2)
        .Text("customField3", m => m.CustomField3)
        .Text("customField4", m => m.CustomField4)
        .Text("customField5", m => m.CustomField5)
        .Text("customField6", m => m.CustomField6)
        .Number("workOrderId", m => m.WorkOrderId)
        .Number("workOrderPositionId", m => m.WorkOrderPositionId)
        .Number("bomLineId", m => m.BomLineId)
        .Number("displayLineNumber", m => m.DisplayLineNumber)
        .Number("branchId", m => m.BranchId)
        .Number("operationId", m => m.OperationId)
        .Number("variantRoutingIndex", m => m.VariantRoutingIndex)
        .Number("colorId", m => m.ColorId)
        .Number("leadTimeDays", m => m.LeadTimeDays)
        .Number("coveragePercentage", m => m.CoveragePercentage)
        .Number("requiredQuantity", m => m.RequiredQuantity)
        .Number("openQuantity", m => m.OpenQuantity)
        .Number("bookedQuantity", m => m.BookedQuantity)
        .Number("reservedQuantity", m => m.ReservedQuantity)
        .Number("totalAvailableStock", m => m.TotalAvailableStock)
        .Number("stockInDefaultWarehouse", m => m.StockInDefaultWarehouse)
        .Number("stagingAreaStock", m => m.StagingAreaStock)
        .Number("totalReservations", m => m.TotalReservations)
        .Number("onOrderQuantity", m => m.OnOrderQuantity)
        .Number("committedQuantity", m => m.CommittedQuantity)
        .Number("plannedQuantity", m => m.PlannedQuantity)
        .Number("transferredQuantity", m => m.TransferredQuantity)
        .Number("transferRequestQuantity", m => m.TransferRequestQuantity)
        .Number("orderedQuantity", m => m.OrderedQuantity)
        .Number("requestedQuantity", m => m.RequestedQuantity)
        .Number("assemblyQuantity", m => m.AssemblyQuantity)
        .Number("dimension1", m => m.Dimension1)
        .Number("dimension2", m => m.Dimension2)
        .Number("dimension3", m => m.Dimension3)
        .Number("purchaseConversionFactor", m => m.PurchaseConversionFactor)
        .Date("purchaseDeliveryDate", m => m.PurchaseDeliveryDate)
        .Date("operationStartDate", m => m.OperationStartDate)
        .Date("requiredDate", m => m.RequiredDate)
        .Bool("managedBySerialNumber", m => m.ManagedBySerialNumber)
        .Bool("managedByBatchNumber", m => m.ManagedByBatchNumber)
        .Bool("assemblyManagedBySerialNumber", m => m.AssemblyManagedBySerialNumber)
        .Bool("assemblyManagedByBatchNumber", m => m.AssemblyManagedByBatchNumber)
        .Bool("isClosed", m => m.IsClosed)
        .Bool("isNegative", m => m.IsNegative)
        .Bool("isBookingAllowed", m => m.IsBookingAllowed)
        .Custom("status",
            factory: (value, _, strategy, exclude) =>
            {
                // Grid filter for the computed status column. Only the "equalTo" and "is"
                // strategies build a predicate; for any other strategy, or for a value outside ok,
                // notok, closed and negative, the factory returns null. The value is lower-cased
                // first, so "NotOk" and "notok" match alike. "ok" and "notok" exclude closed and
                // negative lines, the same conditions the Status switch in
                // LoadMaterialRequirementsAsync uses.
                if (strategy != "equalTo" && strategy != "is")
                    return null;

                // Each predicate is XORed with exclude, which inverts it: value "closed" with
                // exclude true keeps only lines whose IsClosed is false. Sorting on this column
                // uses the Status enum through sortAccessor.
                return value.ToLowerInvariant() switch
                {
                    "ok" => m => (m.Status == MaterialStatus.Ok && !m.IsClosed && !m.IsNegative) ^ exclude,
                    "notok" => m => (m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative) ^ exclude,
                    "closed" => m => m.IsClosed ^ exclude,
                    "negative" => m => m.IsNegative ^ exclude,
                    _ => null
                };
            },
            sortAccessor: (MaterialRequirementLineDto m) => m.Status);

    /// <summary>
    /// Only stores the context and logger; no query runs until a load method is called.
    /// </summary>
    public MaterialRequirementService(BeasDbContext context, ILogger<MaterialRequirementService> logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// The whole matching set is loaded and processed before paging, so the work done grows with
    /// the number of selected lines rather than with PageSize. A resolved barcode replaces every ID
    /// selection given in the request.
    /// </summary>
    public async Task<MaterialRequirementResult> LoadMaterialRequirementsAsync(
        MaterialRequirementRequest request,
        CancellationToken cancellationToken = default)
    {
        // Block CustomFilter (JSON filter) for security - same as TOP service
        if (!string.IsNullOrWhiteSpace(request.CustomFilter))
        {
            // Thrown before any database access, so a request with a non-blank CustomFilter never
            // returns data, even when its other parameters are valid.
            throw new NotSupportedException("CustomFilter is not supported for security reasons. Use the typed filter parameters instead.");
        }

        // Page and PageSize are echoed back even on the early return for an unknown barcode, where
        // the result carries nothing else.
        var result = new MaterialRequirementResult
        {
            Page = request.Page,
            PageSize = request.PageSize
        };

        // Local copies, so a barcode can overwrite the selection without changing the request
        // object.
        var workOrderId = request.WorkOrderId;
        var workOrderPositionId = request.WorkOrderPositionId;
        var bomLineId = request.BomLineId;
        var workOrderIds = request.WorkOrderIds;
        var workOrderPositionIds = request.WorkOrderPositionIds;

        // Resolve barcode if provided (also extracts BomLineId from last segment)
        if (!string.IsNullOrWhiteSpace(request.Barcode))
        {
            var barcodeResult = await ResolveBarcodeAsync(request.Barcode, cancellationToken);
            if (barcodeResult.HasValue)
            {
                // A position barcode yields a null BomLineId, so the whole position loads; the
                // three-part form narrows the load to a single BOM line.
                workOrderId = barcodeResult.Value.WorkOrderId;
                workOrderPositionId = barcodeResult.Value.WorkOrderPositionId;
                bomLineId = barcodeResult.Value.BomLineId;
                // Clear array parameters since barcode resolves to a single work order
                workOrderIds = null;
                workOrderPositionIds = null;
            }
            else
            {
                _logger.LogWarning("Barcode {Barcode} not found", request.Barcode);
                // An unresolvable barcode gives an empty result rather than falling back to the
                // other IDs in the request, so no unrelated lines are shown.
                return result;
            }
        }

        // Without an array of work order IDs, fall back to the single workOrderId (if any)
        if (workOrderIds == null || workOrderIds.Count == 0)
        {
            // For example, an empty WorkOrderIds with WorkOrderId 42 gives the list [42]. When
            // neither is set, workOrderIds stays null and the query applies no work order filter
            // at all, so only the other filters limit which lines load.
            workOrderIds = workOrderId.HasValue ? [workOrderId.Value] : null;
        }

        // Query material requirements for IDs mode
        var rawMaterials = await BuildMaterialRequirementsQuery(
            workOrderIds,
            workOrderPositionId,
            bomLineId,
            request.SalesOrderId,
            request.SalesOrderLineId,
            request.IncludeClosed,
            request.IncludeZeroQuantity,
            request.GroupByItem,
            request.DateFrom,
            request.DateTo)
            .ToListAsync(cancellationToken);

        // Apply C# logic to calculate quantities per material (beas_raw_DetailMaterialsReq logic)
        var processedMaterials = ProcessMaterialRequirements(rawMaterials, request.IncludeZeroQuantity, request.IncludeNegative, request.GroupByItem);

        // Calculate summary before the post-processing filters
        result.Summary = CalculateSummary(processedMaterials);

        // Load WorkOrder summary from database
        if (workOrderId.HasValue)
        {
            // The header summary is only loaded for a single work order from WorkOrderId or a
            // barcode; a request that selects work orders only through WorkOrderIds gets no header
            // summary.
            result.Summary.WorkOrder = await LoadWorkOrderSummaryAsync(workOrderId.Value, cancellationToken);
        }

        // Apply post-processing filters
        IEnumerable<MaterialRequirementLineDto> filteredMaterials = processedMaterials;

        // Filter by WorkOrderPositionIds (for multi-position selection)
        if (workOrderPositionIds != null && workOrderPositionIds.Count > 0)
        {
            // The set gives constant-time membership checks. Positions are matched by position ID
            // alone, across every loaded work order.
            var posSet = workOrderPositionIds.ToHashSet();
            filteredMaterials = filteredMaterials
                .Where(m => posSet.Contains(m.WorkOrderPositionId));
        }

        // OnlyShortage takes precedence, so Status is ignored when it is set. A shortage line is
        // one with NotOk status that is neither closed nor negative, the same rule as the "notOk"
        // status.
        if (request.OnlyShortage)
        {
            filteredMaterials = filteredMaterials
                .Where(m => m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative);
        }
        else if (!string.IsNullOrEmpty(request.Status))
        {
            // Matching here is case-sensitive: only "ok", "notOk", "closed" and "negative" filter,
            // and any other value leaves the list unchanged.
            filteredMaterials = request.Status switch
            {
                "ok" => filteredMaterials.Where(m => m.Status == MaterialStatus.Ok && !m.IsClosed && !m.IsNegative),
                "notOk" => filteredMaterials.Where(m => m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative),
                "closed" => filteredMaterials.Where(m => m.IsClosed),
                "negative" => filteredMaterials.Where(m => m.IsNegative),
                _ => filteredMaterials
            };
        }

        // Apply custom column filters (frontend grid filters) - AFTER IsClosed computation
        filteredMaterials = BuildFilter(filteredMaterials, request.Filter, GridMap);
        // Both calls receive GridMap, which ties grid column names to DTO fields, so grid filters
        // and sorts can target computed values such as Status, OpenQuantity or CoveragePercentage.
        filteredMaterials = BuildSort(filteredMaterials, request.Sort, GridMap);

        // Calculate total count and apply pagination
        var allMaterials = filteredMaterials.ToList();
        // ToList runs the deferred Where clauses, the grid filter and the sort once. TotalCount is
        // the count after every filter and before paging.
        result.TotalCount = allMaterials.Count;

        result.Results = allMaterials
            .Skip((request.Page - 1) * request.PageSize)
            .Take(request.PageSize)
            .ToList();

        return result;
    }

    /// <summary>
    /// Resolves a barcode string to WorkOrder/Position/LineNumber IDs.
    /// Barcode can be a position barcode or "PosDocEntry-PosLineNum-BomLineId".
    /// </summary>
    private async Task<(int WorkOrderId, int WorkOrderPositionId, int? BomLineId)?> ResolveBarcodeAsync(string barcode, CancellationToken cancellationToken = default)
    {
        // Surrounding whitespace is trimmed, and null or blank input resolves to nothing without a
        // query.
        var normalized = barcode?.Trim();
        if (string.IsNullOrEmpty(normalized))
            return null;

        // Normalize to uppercase for case-insensitive comparison
        var normalizedUpper = normalized.ToUpper();

        // Try the position barcode field first
        var workOrderPosition = await _context.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.Barcode != null && p.Barcode.ToUpper() == normalizedUpper)
            .Select(p => new { p.DocEntry, p.LineNumber })
            .FirstOrDefaultAsync(cancellationToken);

        // The position barcode is compared upper-cased on both sides inside the query, so case
        // does not matter. The first matching position wins, and its DocEntry and LineNumber
        // become the work order and position IDs.
        if (workOrderPosition != null)
            return (workOrderPosition.DocEntry, workOrderPosition.LineNumber, null);

        // Format: "PosDocEntry-PosLineNum-BomLineId"
        var parts = normalized.Split('-');
        if (parts.Length == 3 &&
            int.TryParse(parts[0], out var belnr) &&
            int.TryParse(parts[1], out var belpos) &&
            int.TryParse(parts[2], out var posid))
        {
            // The parsed IDs are returned only when such a material line exists, so a well-formed
            // but unknown barcode still resolves to null.
            var material = await _context.WorkOrderMaterials
                .AsNoTracking()
                .Where(b => b.DocEntry == belnr && b.LineNumber == belpos && b.BomLineId == posid)
                .Select(b => new { b.DocEntry, b.LineNumber, b.BomLineId })
                .FirstOrDefaultAsync(cancellationToken);

            if (material != null)
                return (material.DocEntry, material.LineNumber, material.BomLineId);
        }

        // Null tells LoadMaterialRequirementsAsync that nothing matched, and it then logs the
        // barcode and returns an empty result.
        return null;
    }

    /// <summary>
    /// Loads work order header + position summary for the given work order ID.
    /// </summary>
    private async Task<WorkOrderSummaryInfo?> LoadWorkOrderSummaryAsync(int workOrderId, CancellationToken cancellationToken)
    {
        // The header supplies the document number, read from the SalesOrder column, the customer,
        // and the closed and locked flags.
        var workOrder = await _context.WorkOrders
            .AsNoTracking()
            .Where(h => h.DocEntry == workOrderId)
            .Select(h => new
            {
                h.DocEntry,
                DocNumber = h.SalesOrder,
                CustomerCode = h.CustomerId,
                h.CustomerName,
                h.Closed,
                h.Locked
            })
            .FirstOrDefaultAsync(cancellationToken);

        // No header means no summary, even when positions with that DocEntry exist.
        if (workOrder is null)
            return null;

        // Item, quantities and dates come only from the position with the lowest LineNumber. A
        // work order without positions still gets a summary, with those fields null.
        var firstPosition = await _context.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == workOrderId)
            .OrderBy(p => p.LineNumber)
            .Select(p => new
            {
                p.ItemCode,
                p.ItemName,
                p.QuantityPlanned,
                p.QuantityMade,
                p.StartDate,
                p.DeliveryDate
            })
            .FirstOrDefaultAsync(cancellationToken);

        return new WorkOrderSummaryInfo
        {
            DocEntry = workOrder.DocEntry,
            DocNumber = workOrder.DocNumber,
            CustomerCode = workOrder.CustomerCode,
            CustomerName = workOrder.CustomerName,
            ItemCode = firstPosition?.ItemCode,
            ItemName = firstPosition?.ItemName,
            PlannedQuantity = firstPosition?.QuantityPlanned,
            ProducedQuantity = firstPosition?.QuantityMade,
            StartDate = firstPosition?.StartDate,
            DeliveryDate = firstPosition?.DeliveryDate,
            IsClosed = workOrder.Closed,
            IsLocked = workOrder.Locked
        };
    }

    /// <summary>
    /// Marks a reservation as belonging to a work order material line. ReservedQuantity sums only
    /// these, while TotalReservations and TotalAvailableStock count every reservation of the item,
    /// whatever its base type.
    /// </summary>
    private const string ReservationWorkOrderBaseType = "wo";

    /// <summary>
    /// The material lines (BEAS_FTSTL) of the selected work orders with their position, header and
    /// item master: quantities in warehouse units, what is booked and reserved ("wo" reservations of
    /// the line), the stock of the line's warehouse and the item's stock less its reservations.
    /// Zero quantities and grouping are handled on the loaded rows.
    /// </summary>
    private IQueryable<MaterialRequirementRawData> BuildMaterialRequirementsQuery(
        List<int>? workOrderIds,
        int? workOrderPositionId,
        int? bomLineId,
        int? salesOrderId,
        int? salesOrderLineId,
        bool includeClosed,
        bool includeZeroQuantity,
        bool groupByItem,
        DateTime? dateFrom,
        DateTime? dateTo)
    {
        // Filters are added only for supplied values, so each null parameter widens the selection.
        // workOrderPositionId is compared with LineNumber alone, so with several work orders it
        // picks that position number in each of them.
        var materials = _context.WorkOrderMaterials.AsNoTracking();
        if (workOrderIds is { Count: > 0 })
            materials = materials.Where(m => workOrderIds.Contains(m.DocEntry));
        if (workOrderPositionId.HasValue)
            materials = materials.Where(m => m.LineNumber == workOrderPositionId.Value);
        if (bomLineId.HasValue)
            materials = materials.Where(m => m.BomLineId == bomLineId.Value);
        if (!includeClosed)
            materials = materials.Where(m => !m.Closed);
        // Dates are compared as whole days. dateFrom is cut to midnight, and dateTo becomes an
        // exclusive bound at the next midnight, so a dateTo at any time of day includes every line
        // delivered on that day.
        if (dateFrom.HasValue)
            materials = materials.Where(m => m.DeliveryDate >= dateFrom.Value.Date);
        if (dateTo.HasValue)
            materials = materials.Where(m => m.DeliveryDate < dateTo.Value.Date.AddDays(1));

        // Position and header are inner joins, so a material line without both is not returned.
        // The item and the assembly item are left joins, and their fields come back null when the
        // item is missing. Each sales order condition drops out when its parameter is null. Rows
        // are ordered by work order, position, sort ID and BOM line, and
        // ProcessMaterialRequirements keeps this order when not grouping.
        return from m in materials
               join p in _context.WorkOrdersPositions.AsNoTracking() on new { m.DocEntry, m.LineNumber } equals new { p.DocEntry, p.LineNumber }
               join h in _context.WorkOrders.AsNoTracking() on m.DocEntry equals h.DocEntry
               join item in _context.Items.AsNoTracking() on m.ItemCode equals item.ItemCode into items
               from i in items.DefaultIfEmpty()
               join assembly in _context.Items.AsNoTracking() on p.ItemCode equals assembly.ItemCode into assemblies
               from a in assemblies.DefaultIfEmpty()
               where (salesOrderId == null || h.BaseEntry == salesOrderId)
                     && (salesOrderLineId == null || h.SalesOrderLine == salesOrderLineId)
               orderby m.DocEntry, m.LineNumber, m.SortId, m.BomLineId
               select new MaterialRequirementRawData
               {
                   // DisplayLineNumber falls back to BomLineId when SortId is null.
                   // ReservedQuantity sums reservations matched on work order, position and BOM
                   // line, the last through BaseLineNum2. TotalAvailableStock is the item's OnHand
                   // less every reservation of the item, including this line's own: OnHand 100
                   // with reservations of 30 gives 70. StockInDefaultWarehouse sums only the
                   // item's rows for the line's own warehouse. IsBookingAllowedRaw is 1 only when
                   // the line and the header are both open and the header is not locked.
                   WorkOrderId = m.DocEntry,
                   WorkOrderPositionId = m.LineNumber,
                   BomLineId = m.BomLineId,
                   DisplayLineNumber = m.SortId ?? m.BomLineId,
                   PositionText = m.PositionText,
                   Barcode = p.Barcode,
                   WorkOrderNumber = h.DocEntry.ToString(),
                   CustomerCode = h.CustomerId,
                   CustomerName = h.CustomerName,
                   ProjectCode = h.Project,
                   BranchId = h.BPLId,
                   BranchName = h.BPLName,
                   ItemCode = m.ItemCode ?? string.Empty,
                   ItemDescription = m.ItemName,
                   DrawingNumber = m.DrawingNumber ?? i.DrawingNumber,
                   Version = m.Version,
                   ShortVariant = m.ShortVariant,
                   VariantRoutingIndex = m.Vri,
                   UnitOfMeasure = m.WarehouseUnit,
                   ManagedBySerialNumberRaw = i.ManageSerialNumbers,
                   ManagedByBatchNumberRaw = i.ManageBatchNumbers,
                   RawRequiredQuantity = m.TotalQuantityWarehouseUnit ?? 0,
                   AssemblyQuantity = p.QuantityPlanned,
                   BookedQuantity = m.BookedQuantity ?? 0,
                   ReservedQuantity = _context.Reservations
                       .Where(r => r.BaseType == ReservationWorkOrderBaseType && r.BaseDocEntry == m.DocEntry
                                   && r.BaseLineNum == m.LineNumber && r.BaseLineNum2 == m.BomLineId)
                       .Sum(r => r.Quantity ?? 0),
                   WarehouseCode = m.WarehouseCode,
                   BinCode = m.BinCode,
                   StockInDefaultWarehouse = _context.ItemWarehouses
                       .Where(w => w.ItemCode == m.ItemCode && w.WhsCode == m.WarehouseCode)
                       .Sum(w => w.OnHand ?? 0),
                   TotalReservations = _context.Reservations.Where(r => r.ItemCode == m.ItemCode).Sum(r => r.Quantity ?? 0),
                   TotalAvailableStock = (i.OnHand ?? 0) - _context.Reservations.Where(r => r.ItemCode == m.ItemCode).Sum(r => r.Quantity ?? 0),
                   OnOrderQuantity = i.OnOrder ?? 0,
                   CommittedQuantity = i.IsCommitted ?? 0,
                   LeadTimeDays = i.LeadTime,
                   AssemblyItemCode = p.ItemCode,
                   AssemblyItemName = p.ItemName,
                   AssemblyDrawingNumber = a.DrawingNumber,
                   AssemblyManagedBySerialNumberRaw = a.ManageSerialNumbers,
                   AssemblyManagedByBatchNumberRaw = a.ManageBatchNumbers,
                   OperationId = m.OperationId ?? 0,
                   FirstOperationDate = p.StartDate,
                   LastOperationDate = p.EndDate,
                   Dimension1 = m.Dimension1,
                   Dimension2 = m.Dimension2,
                   Dimension3 = m.Dimension3,
                   IsClosedRaw = m.Closed ? 1 : 0,
                   IsBookingAllowedRaw = !m.Closed && !h.Closed && !h.Locked ? 1 : 0,
                   ColorId = m.ColorId,
                   StatusIcon = m.StatusIcon,
                   RoundType = m.RoundType,
                   RoundDecimals = m.RoundDecimals,
                   DontBookScrap = m.DontBookScrap ?? 0,
                   CustomField1 = m.UDF1,
                   CustomField2 = m.UDF2,
                   CustomField3 = m.UDF3,
                   CustomField4 = m.UDF4,
                   CustomField5 = m.UDF5,
                   CustomField6 = m.UDF6
               };
    }

    /// <summary>
    /// Applies beas_raw_DetailMaterialsReq logic to calculate quantities and status
    /// </summary>
    internal static List<MaterialRequirementLineDto> ProcessMaterialRequirements(
        List<MaterialRequirementRawData> rawMaterials,
        bool includeZeroQuantity,
        bool includeNegative,
        bool groupByItem)
    {
        // result collects lines when not grouping; groupingDict holds one accumulator per key when
        // grouping. Only one of the two is returned.
        var result = new List<MaterialRequirementLineDto>();
        var groupingDict = new Dictionary<string, MaterialRequirementLineDto>();

        // Rows are handled one at a time in query order. Each is either skipped by a filter or
        // becomes one DTO, which is then added to result or merged into a group.
        foreach (var raw in rawMaterials)
        {
            // Step 1: Apply BomDef rounding
            var requiredQty = WorkOrderMaterialQuantity.Round(
                raw.RawRequiredQuantity,
                raw.RoundType,
                raw.RoundDecimals);

            // Step 1b: Preserve AssemblyQuantity before it gets overwritten for granular materials
            var assemblyQty = raw.AssemblyQuantity ?? 0m;

            // Step 2: Check if this is a negative quantity position (returns)
            var isNegativePosition = requiredQty < 0;

            // Step 3: Calculate OpenQuantity = RequiredQuantity - BookedQuantity
            // Preserve sign for negative positions
            var openQty = isNegativePosition
                ? Math.Min(0m, requiredQty - raw.BookedQuantity)
                : Math.Max(0m, requiredQty - raw.BookedQuantity);

            // Step 4: Apply filtering based on parameters
            if (!includeZeroQuantity && openQty == 0m && !isNegativePosition)
                continue;

            // Rounding through WorkOrderMaterialQuantity.Round comes first, so the sign test and
            // the clamps use the rounded quantity. The clamps keep openQty on the side of its
            // sign: required 10 with 4 booked gives 6, and with 12 booked gives 0; required -5
            // with -2 booked gives -3, and with -6 booked gives 0. openQty is therefore below zero
            // only on negative positions, and the zero check before this never drops a negative
            // position.
            if (!includeNegative && (isNegativePosition || openQty < 0m))
                continue;

            // Step 5: Calculate Status and CoveragePercentage
            // Formula matches repMaterialAvailabilityPositionsWorkOrder.rpt:
            // coverage = booked + reserved + min(totalAvailable, openQty)
            var status = openQty - raw.ReservedQuantity > 0m && raw.TotalAvailableStock < openQty - raw.ReservedQuantity
                ? MaterialStatus.NotOk
                : MaterialStatus.Ok;

            // Status is NotOk only when the shortfall, openQty less reserved, is positive and
            // available stock is below it. With open 10 and reserved 4 the shortfall is 6, so
            // available 5 gives NotOk and available 6 gives Ok. Coverage stays 0 when the required
            // quantity is zero or negative, which also avoids a division by zero.
            var coveragePercentage = 0m;
            if (requiredQty > 0m)
            {
                // Required 10, booked 2, reserved 3, open 8 and available 4 give 2 + 3 + min(4, 8)
                // = 9, which is 90 percent.
                var coverageTotal = raw.BookedQuantity + raw.ReservedQuantity + Math.Min(raw.TotalAvailableStock, openQty);
                // Capped because the parts can exceed the requirement: required 10 with booked 6,
                // reserved 3 and available 8 has open 4 and totals 6 + 3 + 4 = 13, which would be
                // 130 and is stored as 100.
                coveragePercentage = Math.Min(100m, (coverageTotal / requiredQty) * 100m);
            }

            // OpenQuantity is stored minus ReservedQuantity, so a positive position with more
            // reserved than open goes below zero. For example, open 2 and reserved 5 gives -3. The
            // check that follows drops such lines unless includeNegative is set. Status uses the
            // same reservation-adjusted quantity; coverage uses the open quantity before reservations.
            var materialDto = MapToLineDto(raw, requiredQty, assemblyQty, openQty, isNegativePosition, status, coveragePercentage);

            // Step 6: Add negative position filtering check
            if (!includeNegative && materialDto.OpenQuantity < 0)
                continue;

            // Step 7: Handle grouping if requested
            if (groupByItem)
            {
                // Key must include all dimension columns that aren't already part of
                // (ItemCode, WarehouseCode, Version): BranchId, Dimension1-3,
                // VariantRoutingIndex and ShortVariant.
                // Otherwise distinct variant combinations (e.g. same ItemCode with and
                // without SV) silently merge into a single row.
                var groupKey = $"{materialDto.ItemCode}|{materialDto.WarehouseCode}|{materialDto.Version}|{materialDto.BranchId}|{materialDto.Dimension1}|{materialDto.Dimension2}|{materialDto.Dimension3}|{materialDto.VariantRoutingIndex}|{materialDto.ShortVariant}";

                // Null parts become empty text in the key, so a null Version and an empty Version
                // fall into one group. The first line with a key becomes the accumulator itself,
                // so its work order, position, stock figures and coverage are kept as they are.
                if (groupingDict.TryGetValue(groupKey, out var existing))
                {
                    // Only these five quantities are summed. The OpenQuantity being added is
                    // already net of reservations.
                    existing.RequiredQuantity += materialDto.RequiredQuantity;
                    existing.PlannedQuantity += materialDto.PlannedQuantity;
                    existing.BookedQuantity += materialDto.BookedQuantity;
                    existing.ReservedQuantity += materialDto.ReservedQuantity;
                    existing.OpenQuantity += materialDto.OpenQuantity;
                    // Status is recomputed from the summed open quantity without subtracting
                    // reservations again. A summed open quantity of 0 or less is Ok, and summed
                    // open 6 with available 5 is NotOk.
                    existing.Status = existing.OpenQuantity <= 0m
                        ? MaterialStatus.Ok
                        : (existing.TotalAvailableStock >= existing.OpenQuantity ? MaterialStatus.Ok : MaterialStatus.NotOk);
                }
                else
                {
                    // Stored by reference, so later merges change this DTO in place.
                    groupingDict[groupKey] = materialDto;
                }
            }
            else
            {
                result.Add(materialDto);
            }
        }

        // Grouped output is the dictionary's values; without grouping, the query order is kept.
        return groupByItem ? groupingDict.Values.ToList() : result;
    }

    /// <summary>
    /// Maps processed raw data to MaterialRequirementLineDto
    /// </summary>
    private static MaterialRequirementLineDto MapToLineDto(MaterialRequirementRawData raw, decimal requiredQty, decimal assemblyQty, decimal openQty, bool isNegativePosition, MaterialStatus status, decimal coveragePercentage)
    {
        // Mapping also derives values. PlannedQuantity keeps the unrounded quantity while
        // RequiredQuantity is rounded, and OpenQuantity is stored net of reservations.
        // TransferRequestQuantity is the part not yet transferred and never goes below zero: 10
        // requested with 4 transferred gives 6, and with 12 transferred gives 0. OrderedQuantity
        // includes the requested quantity. The managed-by flags are true only for "Y". An
        // OperationId of 0 becomes null, RequiredDate takes the first operation date or else the
        // last, and a conversion factor of 0 or less becomes 1.
        return new MaterialRequirementLineDto
        {
            WorkOrderId = raw.WorkOrderId,
            WorkOrderPositionId = raw.WorkOrderPositionId,
            BomLineId = raw.BomLineId,
            DisplayLineNumber = raw.DisplayLineNumber,
            PositionText = raw.PositionText,
            Barcode = raw.Barcode,
            WorkOrderNumber = raw.WorkOrderNumber,
            CustomerCode = raw.CustomerCode,
            CustomerName = raw.CustomerName,
            ProjectCode = raw.ProjectCode,
            BranchId = raw.BranchId,
            BranchName = raw.BranchName,
            ItemCode = raw.ItemCode,
            ItemDescription = raw.ItemDescription,
            DrawingNumber = raw.DrawingNumber,
            Version = raw.Version,
            ShortVariant = raw.ShortVariant,
            VariantRoutingIndex = raw.VariantRoutingIndex,
            UnitOfMeasure = raw.UnitOfMeasure,
            ManagedBySerialNumber = raw.ManagedBySerialNumberRaw == "Y",
            ManagedByBatchNumber = raw.ManagedByBatchNumberRaw == "Y",
            SupplierCode = raw.SupplierCode,
            RequiredQuantity = requiredQty,
            PlannedQuantity = raw.RawRequiredQuantity,
            BookedQuantity = raw.BookedQuantity,
            ReservedQuantity = raw.ReservedQuantity,
            OpenQuantity = openQty - raw.ReservedQuantity,
            TransferredQuantity = raw.TransferredQuantity,
            TransferRequestQuantity = Math.Max(0m, raw.TransferRequestQuantity - raw.TransferredQuantity),
            OrderedQuantity = raw.OrderedQuantity + raw.RequestedQuantity,
            RequestedQuantity = raw.RequestedQuantity,
            WarehouseCode = raw.WarehouseCode,
            BinCode = raw.BinCode,
            StockInDefaultWarehouse = raw.StockInDefaultWarehouse,
            TotalAvailableStock = raw.TotalAvailableStock,
            StagingAreaStock = raw.StagingAreaStock,
            TotalReservations = raw.TotalReservations,
            OnOrderQuantity = raw.OnOrderQuantity,
            CommittedQuantity = raw.CommittedQuantity,
            LeadTimeDays = raw.LeadTimeDays,
            PurchaseDeliveryDate = raw.PurchaseDeliveryDate,
            AssemblyItemCode = raw.AssemblyItemCode,
            AssemblyItemName = raw.AssemblyItemName,
            AssemblyDrawingNumber = raw.AssemblyDrawingNumber,
            AssemblyQuantity = assemblyQty,
            AssemblyManagedBySerialNumber = raw.AssemblyManagedBySerialNumberRaw == "Y",
            AssemblyManagedByBatchNumber = raw.AssemblyManagedByBatchNumberRaw == "Y",
            OperationId = raw.OperationId > 0 ? raw.OperationId : null,
            OperationDescription = raw.OperationDescription,
            OperationStartDate = raw.OperationStartDate,
            RequiredDate = raw.FirstOperationDate ?? raw.LastOperationDate,
            FirstOperationDate = raw.FirstOperationDate,
            LastOperationDate = raw.LastOperationDate,
            Dimension1 = raw.Dimension1,
            Dimension2 = raw.Dimension2,
            Dimension3 = raw.Dimension3,
            PurchaseUnitOfMeasure = raw.PurchaseUnitOfMeasure,
            PurchaseConversionFactor = raw.PurchaseConversionFactor > 0m ? raw.PurchaseConversionFactor : 1m,
            IsClosed = raw.IsClosedRaw == 1,
            IsNegative = isNegativePosition,
            IsBookingAllowed = raw.IsBookingAllowedRaw == 1,
            ColorId = raw.ColorId,
            StatusIcon = raw.StatusIcon,
            Status = status,
            CoveragePercentage = coveragePercentage,
            CustomField1 = raw.CustomField1,
            CustomField2 = raw.CustomField2,
            CustomField3 = raw.CustomField3,
            CustomField4 = raw.CustomField4,
            CustomField5 = raw.CustomField5,
            CustomField6 = raw.CustomField6
        };
    }

    /// <summary>
    /// Calculates summary statistics for the materials list
    /// </summary>
    private static MaterialRequirementSummary CalculateSummary(List<MaterialRequirementLineDto> materials)
    {
        // Counts rows after processing and grouping but before the status, position and grid
        // filters. Every row has Status Ok or NotOk, so closed and negative rows also appear in
        // those two counts. The reservation counts use the net OpenQuantity: reserved 5 with open
        // 2 stores -3 and counts as fully reserved, while reserved 2 with open 5 leaves 3 and
        // counts as partially reserved.
        return new MaterialRequirementSummary
        {
            TotalMaterials = materials.Count,
            MaterialsOk = materials.Count(m => m.Status == MaterialStatus.Ok),
            MaterialsNotOk = materials.Count(m => m.Status == MaterialStatus.NotOk),
            NegativeMaterials = materials.Count(m => m.IsNegative),
            ClosedMaterials = materials.Count(m => m.IsClosed),
            FullyReservedMaterials = materials.Count(m => m.ReservedQuantity > 0m && m.OpenQuantity <= 0m),
            PartiallyReservedMaterials = materials.Count(m => m.ReservedQuantity > 0m && m.OpenQuantity > 0m)
        };
    }

    /// <summary>
    /// Raw data returned from the database query for material requirements
    /// </summary>
    internal class MaterialRequirementRawData
    {
        /// <summary>
        /// Work order DocEntry. Together with WorkOrderPositionId and BomLineId it identifies one
        /// material line and matches that line's reservations.
        /// </summary>
        public int WorkOrderId { get; set; }
        public int WorkOrderPositionId { get; set; }
        public int BomLineId { get; set; }
        public int DisplayLineNumber { get; set; }
        public string? PositionText { get; set; }
        public string? Barcode { get; set; }
        public string? WorkOrderNumber { get; set; }
        public string? CustomerCode { get; set; }
        public string? CustomerName { get; set; }
        public string? ProjectCode { get; set; }
        public int? BranchId { get; set; }
        public string? BranchName { get; set; }
        /// <summary>
        /// Never null: the query maps a missing item code to an empty string, and the grouping key
        /// relies on it.
        /// </summary>
        public string ItemCode { get; set; } = string.Empty;
        public string? ItemDescription { get; set; }
        public string? DrawingNumber { get; set; }
        public string? Version { get; set; }
        public string? ShortVariant { get; set; }
        public int? VariantRoutingIndex { get; set; }
        public string? UnitOfMeasure { get; set; }
        /// <summary>
        /// Item master flag text; MapToLineDto treats only "Y" as true, so a null value from a
        /// missing item means false.
        /// </summary>
        public string? ManagedBySerialNumberRaw { get; set; }
        public string? ManagedByBatchNumberRaw { get; set; }
        public string? SupplierCode { get; set; }
        /// <summary>
        /// Unrounded quantity in warehouse units, 0 when unset. It becomes PlannedQuantity directly
        /// and RequiredQuantity after rounding.
        /// </summary>
        public decimal RawRequiredQuantity { get; set; }
        /// <summary>
        /// Planned quantity of the position; processing turns a null into 0.
        /// </summary>
        public decimal? AssemblyQuantity { get; set; }
        public decimal BookedQuantity { get; set; }
        /// <summary>
        /// Sum of the "wo" reservations that point at this exact material line.
        /// </summary>
        public decimal ReservedQuantity { get; set; }
        public decimal TransferredQuantity { get; set; }
        public decimal TransferRequestQuantity { get; set; }
        public decimal OrderedQuantity { get; set; }
        public decimal RequestedQuantity { get; set; }
        public string? WarehouseCode { get; set; }
        public string? BinCode { get; set; }
        public decimal StockInDefaultWarehouse { get; set; }
        public decimal TotalAvailableStock { get; set; }
        public decimal StagingAreaStock { get; set; }
        public decimal TotalReservations { get; set; }
        public decimal OnOrderQuantity { get; set; }
        public decimal CommittedQuantity { get; set; }
        public int? LeadTimeDays { get; set; }
        public DateTime? PurchaseDeliveryDate { get; set; }
        public string? AssemblyItemCode { get; set; }
        public string? AssemblyItemName { get; set; }
        public string? AssemblyDrawingNumber { get; set; }
        public string? AssemblyManagedBySerialNumberRaw { get; set; }
        public string? AssemblyManagedByBatchNumberRaw { get; set; }
        /// <summary>
        /// 0 when the line has no operation; MapToLineDto turns 0 into null.
        /// </summary>
        public int OperationId { get; set; }
        public string? OperationDescription { get; set; }
        public DateTime? OperationStartDate { get; set; }
        public DateTime? RequiredDate { get; set; }
        public DateTime? FirstOperationDate { get; set; }
        public DateTime? LastOperationDate { get; set; }
        public decimal? Dimension1 { get; set; }
        public decimal? Dimension2 { get; set; }
        public decimal? Dimension3 { get; set; }
        public string? PurchaseUnitOfMeasure { get; set; }
        public decimal PurchaseConversionFactor { get; set; }
        /// <summary>
        /// 1 when the material line is closed, otherwise 0. IsBookingAllowedRaw uses the same 0/1
        /// convention.
        /// </summary>
        public int IsClosedRaw { get; set; }
        public int IsBookingAllowedRaw { get; set; }
        public int? ColorId { get; set; }
        public string? StatusIcon { get; set; }

        // BomDef rounding columns
        public int? RoundType { get; set; }
        /// <summary>
        /// Passed with RoundType to WorkOrderMaterialQuantity.Round, which decides how the required
        /// quantity is rounded.
        /// </summary>
        public int? RoundDecimals { get; set; }

        // BomDef: No Scrap Booking
        public int DontBookScrap { get; set; }

        // Custom fields
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public string? CustomField5 { get; set; }
        public string? CustomField6 { get; set; }
    }
}
