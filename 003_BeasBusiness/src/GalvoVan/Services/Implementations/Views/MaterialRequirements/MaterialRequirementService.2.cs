/*
 * Builds a paged, filterable list of material requirements for work orders.
 * LoadMaterialRequirementsAsync first checks the request and may turn a barcode into work order,
 * position and BOM line ids. It then runs the material query and passes the raw rows to
 * ProcessMaterialRequirements, which rounds each requirement with ApplyRounding, derives open
 * quantity, shortage status and coverage, maps rows through MapToLineDto and can merge them per
 * item key. CalculateSummary counts the processed rows before position, status and grid filters
 * narrow them. The static GridMap whitelist then drives in-memory filtering and sorting before
 * paging, and a single work order request also gets header details from LoadWorkOrderSummaryAsync.
 */
using System.Linq.Expressions;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.MaterialRequirement;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using static BeasBusiness.Others.Utils.Formatters;

namespace BeasBusiness.Services.Implementations.Views.MaterialRequirements
{
    /// <summary>
    /// Repository implementation for material requirement analysis
    /// </summary>
    public partial class MaterialRequirementService : IMaterialRequirementRepository
    {
        /// <summary>
        /// The lookups below read through this context with AsNoTracking, so fetched rows are not
        /// change-tracked.
        /// </summary>
        private readonly BeasDbContext _context;
        private readonly ILogger<MaterialRequirementService> _logger;

        /// <summary>
        /// Grid-filter whitelist for the material requirement list.
        /// <c>status</c> is compared against an ok/notOk/closed/negative token.
        /// </summary>
        private static readonly ExpressionFilterMap<MaterialRequirementLineDto> GridMap = BuildGridMap();

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialRequirementService"/> class.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="logger">The logger instance.</param>
        public MaterialRequirementService(BeasDbContext context, ILogger<MaterialRequirementService> logger)
        {
            _context = context;
            _logger = logger;
        }

        /// <summary>
        /// Loads material requirements based on the specified request parameters.
        /// </summary>
        /// <param name="request">The material requirement request containing query parameters.</param>
        /// <returns>A paginated result of material requirement line items.</returns>
        public async Task<MaterialRequirementResult> LoadMaterialRequirementsAsync(MaterialRequirementRequest request, CancellationToken cancellationToken = default)
        {
            // A non-blank CustomFilter stops the whole call with NotSupportedException before any
            // database work, so callers must use the typed request fields.
            if (!string.IsNullOrWhiteSpace(request.CustomFilter))
                throw new NotSupportedException("CustomFilter is not supported for security reasons. Use the typed filter parameters instead.");

            // Page and PageSize are copied back even when the method returns early, as it does for
            // an unknown barcode.
            var result = new MaterialRequirementResult
            {
                Page = request.Page,
                PageSize = request.PageSize
            };

            // The ids are copied into locals so a resolved barcode can replace them without
            // changing the request object.
            int? workOrderId = request.WorkOrderId;
            int? workOrderPositionId = request.WorkOrderPositionId;
            int? bomLineId = request.BomLineId;
            List<int>? workOrderIds = request.WorkOrderIds;
            List<int>? workOrderPositionIds = request.WorkOrderPositionIds;

            // Resolve barcode to WorkOrderId / WorkOrderPositionId / BomLineId
            // Barcode format: WorkOrderDocEntry-LineNum-BomLineId (e.g. 790-0-4)
            if (!string.IsNullOrWhiteSpace(request.Barcode))
            {
                // Only non-blank barcodes reach this call, but ResolveBarcodeAsync trims them and
                // can still return null when nothing matches.
                var barcodeResult = await ResolveBarcodeAsync(request.Barcode, cancellationToken);
                if (barcodeResult.HasValue)
                {
                    workOrderId = barcodeResult.Value.workOrderId;
                    workOrderPositionId = barcodeResult.Value.workOrderPositionId;
                    bomLineId = barcodeResult.Value.bomLineId;
                    // The batch lists are cleared so that the barcode's single work order drives
                    // the query, and the position-list filter further down is skipped.
                    workOrderIds = null;
                    workOrderPositionIds = null;
                }
                else
                {
                    // For an unresolved barcode the call returns early with no query, so Summary,
                    // TotalCount and Results are never filled.
                    _logger.LogWarning("Barcode {Barcode} not found", request.Barcode);
                    return result;
                }
            }

            // Convert single WorkOrderId to WorkOrderIds for batch mode
            if (workOrderIds == null || workOrderIds.Count == 0)
                workOrderIds = workOrderId.HasValue ? new List<int> { workOrderId.Value } : null;

            // Execute the material requirements query (handles both single and batch mode)
            var rawMaterials = await BuildMaterialRequirementsQuery(
                workOrderIds, workOrderPositionId, bomLineId,
                request.SalesOrderId, request.SalesOrderLineId,
                request.IncludeClosed, request.IncludeZeroQuantity, request.GroupByItem,
                request.DateFrom, request.DateTo
            ).ToListAsync(cancellationToken);

            // Process and calculate each material item
            var processedMaterials = ProcessMaterialRequirements(rawMaterials, request.IncludeZeroQuantity, request.IncludeNegative, request.GroupByItem);

            // Calculate summary (always available)
            result.Summary = CalculateSummary(processedMaterials);

            // Load work order summary info if loading a single work order
            if (workOrderId.HasValue)
                result.Summary.WorkOrder = await LoadWorkOrderSummaryAsync(workOrderId.Value, cancellationToken);

            // Filtering and sorting run in memory over the processed rows; the summary above covers all of them.
            IEnumerable<MaterialRequirementLineDto> filteredMaterials = processedMaterials;

            // Position ids are filtered after the summary is built, so the summary still counts
            // rows of every position. A null or empty list leaves the rows unfiltered.
            if (workOrderPositionIds != null && workOrderPositionIds.Count > 0)
            {
                // Putting the ids in a HashSet keeps each membership test constant-time while the
                // rows are enumerated.
                var posSet = workOrderPositionIds.ToHashSet();
                filteredMaterials = filteredMaterials.Where(m => posSet.Contains(m.WorkOrderPositionId));
            }

            // Apply filters
            if (request.OnlyShortage)
                filteredMaterials = filteredMaterials.Where(m => m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative);
            else if (!string.IsNullOrEmpty(request.Status))
            {
                // The tokens are compared exactly, so a different spelling such as "notok" reaches
                // the default arm and leaves the rows unfiltered. OnlyShortage is checked first
                // and wins over any Status value.
                filteredMaterials = request.Status switch
                {
                    "ok" => filteredMaterials.Where(m => m.Status == MaterialStatus.Ok && !m.IsClosed && !m.IsNegative),
                    "notOk" => filteredMaterials.Where(m => m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative),
                    "closed" => filteredMaterials.Where(m => m.IsClosed),
                    "negative" => filteredMaterials.Where(m => m.IsNegative),
                    _ => filteredMaterials
                };
            }

            // Grid filters are resolved through GridMap, so only keys registered there apply. The
            // status entry lowercases its value, builds a test only for the equalTo and is
            // strategies, and negates that test when exclude is set.
            filteredMaterials = filteredMaterials.BuildFilter(request.Filter, GridMap);

            // Sorting resolves its column keys through the same GridMap whitelist as filtering.
            filteredMaterials = filteredMaterials.BuildSort(request.Sort, GridMap);

            // TotalCount is taken after every filter but before paging, so it counts the matching
            // rows across all pages.
            var totalCount = filteredMaterials.Count();

            result.TotalCount = totalCount;
            // Page numbers start at one: page 1 with size 50 skips 0 rows, and page 3 skips 100. A
            // zero or negative skip count makes Skip skip nothing.
            result.Results = filteredMaterials
                .Skip((request.Page - 1) * request.PageSize)
                .Take(request.PageSize)
                .ToList();

            return result;
        }

        /// <summary>
        /// Resolves a barcode to WorkOrderId, WorkOrderPositionId, and BomLineId.
        /// Supported formats:
        /// - WorkOrderPosition barcode: the barcode stored on the work order position
        /// - WorkOrderMaterial barcode: BELNUM-BELPOS-POSID (e.g. "123-10-5")
        ///   where POSID is the WorkOrderMaterial position identifier.
        /// </summary>
        private async Task<(int workOrderId, int workOrderPositionId, int? bomLineId)?> ResolveBarcodeAsync(
            string barcode,
            CancellationToken cancellationToken = default)
        {
            // Trim removes surrounding whitespace, and the null-conditional operator keeps a null
            // argument from throwing.
            var normalized = barcode?.Trim();
            if (string.IsNullOrEmpty(normalized))
                return null;

            // Try WorkOrderPosition barcode first
            var normalizedUpper = normalized.ToUpper();
            // Position barcodes are tried first. Both sides are upper-cased, so the match ignores
            // letter case. No ordering is applied, so if several positions share a barcode, any
            // one of them may be returned.
            var position = await _context.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.Barcode != null && p.Barcode.ToUpper() == normalizedUpper)
                .Select(p => new { p.DocEntry, p.LineNumber })
                .FirstOrDefaultAsync(cancellationToken);

            if (position != null)
                return (position.DocEntry, position.LineNumber, null);

            // Try WorkOrderMaterial barcode (BELNUM-BELPOS-POSID)
            var parts = normalized.Split('-');
            if (parts.Length == 3 && int.TryParse(parts[0], out var belnr) && int.TryParse(parts[1], out var belpos) && int.TryParse(parts[2], out var posid))
            {
                // All three numbers must match the same material row, and the ids returned are
                // read from that row.
                var material = await _context.WorkOrderMaterials
                    .AsNoTracking()
                    .Where(b => b.DocEntry == belnr && b.LineNumber == belpos && b.BomLineId == posid)
                    .Select(b => new { b.DocEntry, b.LineNumber, b.BomLineId })
                    .FirstOrDefaultAsync(cancellationToken);

                if (material != null)
                    return (material.DocEntry, material.LineNumber, material.BomLineId);
            }
            // Could not resolve the barcode
            return null;
        }

        /// <summary>
        /// Loads lightweight metadata for a single work order header.
        /// Exposed only for single-work-order requests to populate
        /// <see cref="MaterialRequirementSummary.WorkOrder"/>.
        /// </summary>
        private async Task<WorkOrderSummaryInfo?> LoadWorkOrderSummaryAsync(int workOrderId, CancellationToken cancellationToken)
        {
            // The header is read first; if no work order exists, the method returns null without
            // querying positions.
            var wo = await _context.WorkOrders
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

            if (wo is null)
                return null;

            // Item, quantity and date fields come from the position with the lowest line number.
            // If there are no positions, those fields stay null while the header fields are still
            // filled.
            var firstPosition = await _context.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.DocEntry == workOrderId)
                .OrderBy(p => p.LineNumber)
                .Select(p => new
                {
                    p.ItemCode,
                    p.ItemName,
                    PlannedQuantity = p.QuantityPlanned,
                    ProducedQuantity = p.QuantityMade,
                    p.StartDate,
                    p.DeliveryDate
                })
                .FirstOrDefaultAsync(cancellationToken);

            // DocNumber is filled from the header's SalesOrder column, and CustomerCode from
            // CustomerId.
            return new WorkOrderSummaryInfo
            {
                DocEntry = wo.DocEntry,
                DocNumber = wo.DocNumber,
                CustomerCode = wo.CustomerCode,
                CustomerName = wo.CustomerName,
                ItemCode = firstPosition?.ItemCode,
                ItemName = firstPosition?.ItemName,
                PlannedQuantity = firstPosition?.PlannedQuantity,
                ProducedQuantity = firstPosition?.ProducedQuantity,
                StartDate = firstPosition?.StartDate,
                DeliveryDate = firstPosition?.DeliveryDate,
                IsClosed = wo.Closed,
                IsLocked = wo.Locked
            };
        }

        /// <summary>
        /// Processes raw material requirements from database query and enriches with business logic
        /// </summary>
        private static List<MaterialRequirementLineDto> ProcessMaterialRequirements(
            List<MaterialRequirementRawData> rawMaterials,
            bool includeZeroQuantity,
            bool includeNegative,
            bool groupByItem)
        {
            // Ungrouped rows keep their query order in this list.
            var allMaterials = new List<MaterialRequirementLineDto>();
            // Maps each grouping key to the first DTO seen for it; later rows with the same key
            // add their quantities into that same instance.
            var groupedMaterials = new Dictionary<string, MaterialRequirementLineDto>();

            foreach (var rawMaterial in rawMaterials)
            {
                // Apply rounding: type 1=up, 2=down, 3=math (default)
                var requiredQty = ApplyRounding(rawMaterial.RawRequiredQuantity, rawMaterial.RoundType, rawMaterial.RoundDecimals);
                // A missing assembly quantity becomes 0.
                var assemblyQty = rawMaterial.AssemblyQuantity ?? 0m;
                // The sign of the rounded quantity decides whether a position is negative. For
                // example, -0.0000004 with no rounding settings rounds to zero at six decimals and
                // counts as positive.
                var isNegativePosition = requiredQty < 0;

                // Skip zero-quantity lines if configured
                var openQty = isNegativePosition
                    ? Math.Min(0m, requiredQty - rawMaterial.BookedQuantity)
                    : Math.Max(0m, requiredQty - rawMaterial.BookedQuantity);

                // The open quantity never crosses zero. With required 10, booked 4 gives 6 and
                // booked 12 gives 0; with required -5, booked -2 gives -3. Zero-open lines are
                // dropped unless includeZeroQuantity is set, but negative positions always pass
                // this check. Since a positive position never has a negative openQty, the next
                // check drops only negative positions.
                if (!includeZeroQuantity && openQty == 0 && !isNegativePosition)
                    continue;

                // Skip negative positions if not wanted
                if (!includeNegative && (isNegativePosition || openQty < 0))
                    continue;

                // A line is short only when something is still open after reservations and total
                // available stock cannot cover it; zero or negative open quantity is always Ok.
                // Example: open 10, reserved 4, stock 4 gives NotOk; stock 6 gives Ok.
                var status = openQty - rawMaterial.ReservedQuantity > 0 && rawMaterial.TotalAvailableStock < openQty - rawMaterial.ReservedQuantity
                    ? MaterialStatus.NotOk
                    : MaterialStatus.Ok;

                // Coverage percentage: how much of the required quantity is covered by booked + reserved + stock
                var coveragePct = 0m;
                // Coverage is computed only for positive requirements, which avoids dividing by
                // zero; zero and negative lines keep 0.
                if (requiredQty > 0)
                {
                    // Stock is counted only up to the quantity still open.
                    var coveredByStock = Math.Min(rawMaterial.TotalAvailableStock, openQty);
                    // Example: required 10, booked 4 (open 6), reserved 2 and stock 3 gives (4 + 2
                    // + 3) / 10 × 100 = 90. The outer Min caps any larger result at 100.
                    coveragePct = Math.Min(100m, (rawMaterial.BookedQuantity + rawMaterial.ReservedQuantity + coveredByStock) / requiredQty * 100m);
                }

                // On the DTO, OpenQuantity becomes openQty minus the reserved quantity, so it can
                // go negative even for a positive position.
                var materialDto = MapToLineDto(rawMaterial, requiredQty, assemblyQty, openQty, isNegativePosition, status, coveragePct);

                // This second check catches those lines: open 6 with 8 reserved gives -2, and the
                // line is dropped unless includeNegative is set.
                if (!includeNegative && materialDto.OpenQuantity < 0)
                    continue;

                // Grouping happens only after every skip above, so excluded rows never enter a
                // group.
                if (groupByItem)
                {
                    // Group by item code and warehouse
                    var groupKey = $"{rawMaterial.ItemCode}|{rawMaterial.WarehouseCode}|{rawMaterial.Version}|{rawMaterial.BranchId}|{rawMaterial.Dimension1}|{rawMaterial.Dimension2}|{rawMaterial.Dimension3}|{rawMaterial.VariantRoutingIndex}|{rawMaterial.ShortVariant}";
                    // The key joins item, warehouse, version, branch, the three dimensions,
                    // routing index and short variant with '|', so rows that differ in any part
                    // stay separate. Null parts render as empty text.
                    if (groupedMaterials.TryGetValue(groupKey, out var existing))
                    {
                        // Aggregate quantities
                        existing.RequiredQuantity += materialDto.RequiredQuantity;
                        existing.PlannedQuantity += materialDto.PlannedQuantity;
                        existing.BookedQuantity += materialDto.BookedQuantity;
                        existing.ReservedQuantity += materialDto.ReservedQuantity;
                        existing.OpenQuantity += materialDto.OpenQuantity;
                        // Status is recomputed from the summed OpenQuantity against the first
                        // row's TotalAvailableStock: Ok when nothing is open or the stock covers
                        // it. Only the five quantities above are summed, so coverage, stock,
                        // ordered and transfer values and all flags keep the first row's values.
                        existing.Status = existing.OpenQuantity <= 0 || existing.TotalAvailableStock >= existing.OpenQuantity
                            ? MaterialStatus.Ok
                            : MaterialStatus.NotOk;
                    }
                    else
                    {
                        // The first row's DTO itself becomes the group's aggregate.
                        groupedMaterials[groupKey] = materialDto;
                    }
                }
                else
                {
                    // Add individual line
                    allMaterials.Add(materialDto);
                }
            }

            // In grouped mode only the aggregates are returned, and allMaterials stays empty.
            return groupByItem ? groupedMaterials.Values.ToList() : allMaterials;
        }

        /// <summary>
        /// Copies a raw row into the line DTO, taking the rounded requirement, open quantity,
        /// status and coverage from the caller. PlannedQuantity keeps the unrounded requirement,
        /// while RequiredQuantity holds the rounded one. Text flags equal to "Y" and integer flags
        /// equal to 1 become true; every other value, including null, becomes false.
        /// </summary>
        private static MaterialRequirementLineDto MapToLineDto(
            MaterialRequirementRawData raw,
            decimal requiredQty,
            decimal assemblyQty,
            decimal openQty,
            bool isNegativePosition,
            MaterialStatus status,
            decimal coveragePercentage)
        {
            // Transfer requests are reported net of what has been transferred, floored at 0. An
            // operation id of 0 or less becomes null, a conversion factor of 0 or less becomes 1,
            // and RequiredDate takes the first operation date or, when that is null, the last one.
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
                OrderedQuantity = raw.OrderedQuantity + raw.RequestedQuantity, // Merge PUR+REQ into Ordered
                RequestedQuantity = raw.RequestedQuantity, // Keep separate REQ for visibility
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
                PurchaseConversionFactor = raw.PurchaseConversionFactor > 0 ? raw.PurchaseConversionFactor : 1,
                IsClosed = raw.IsClosedRaw == 1,
                IsNegative = isNegativePosition,
                IsBookingAllowed = raw.IsBookingAllowedRaw == 1,
                ColorId = raw.ColorId,
                StatusIcon = raw.StatusIcon,
                Status = status,
                CoveragePercentage = coveragePercentage,
                // User fields
                CustomField1 = raw.CustomField1,
                CustomField2 = raw.CustomField2,
                CustomField3 = raw.CustomField3,
                CustomField4 = raw.CustomField4,
                CustomField5 = raw.CustomField5,
                CustomField6 = raw.CustomField6
            };
        }

        /// <summary>
        /// Rounds a quantity according to the item's rounding settings, rounding to six decimals
        /// when either setting is missing. Type 1 scales by ten to the power of the decimals, takes
        /// the ceiling and scales back, so 2.341 at 2 decimals gives 2.35; type 2 floors instead
        /// and gives 2.34. Ceiling moves toward positive infinity, so -2.341 gives -2.34 under type
        /// 1. Any other type uses Math.Round, which for decimals rounds midpoints to even, so 2.345
        /// gives 2.34.
        /// </summary>
        private static decimal ApplyRounding(decimal value, int? roundType, int? roundDecimals)
        {
            if (!roundType.HasValue || !roundDecimals.HasValue)
                return Math.Round(value, 6);
            var decimals = roundDecimals.Value;
            // Math.Round accepts a decimals count only from 0 to 28.
            return roundType.Value switch
            {
                1 => Math.Ceiling(value * (decimal)Math.Pow(10, decimals)) / (decimal)Math.Pow(10, decimals), // Up
                2 => Math.Floor(value * (decimal)Math.Pow(10, decimals)) / (decimal)Math.Pow(10, decimals), // Down
                _ => Math.Round(value, decimals) // Math (default)
            };
        }

        /// <summary>
        /// Counts over the rows it is given, before any later filter. Ok and NotOk add up to the
        /// total because processing assigns only those two statuses, and closed and negative rows
        /// are counted both inside them and again on their own. The reserved counts use the DTO
        /// OpenQuantity, which already has reservations subtracted: reserved 5 with open 0 or less
        /// counts as fully reserved, and reserved 5 with open 3 as partially reserved.
        /// </summary>
        private static MaterialRequirementSummary CalculateSummary(List<MaterialRequirementLineDto> materials)
        {
            return new MaterialRequirementSummary
            {
                TotalMaterials = materials.Count,
                MaterialsOk = materials.Count(m => m.Status == MaterialStatus.Ok),
                MaterialsNotOk = materials.Count(m => m.Status == MaterialStatus.NotOk),
                NegativeMaterials = materials.Count(m => m.IsNegative),
                ClosedMaterials = materials.Count(m => m.IsClosed),
                FullyReservedMaterials = materials.Count(m => m.ReservedQuantity > 0 && m.OpenQuantity <= 0),
                PartiallyReservedMaterials = materials.Count(m => m.ReservedQuantity > 0 && m.OpenQuantity > 0)
            };
        }

        /// <summary>
        /// Grid-filter whitelist for the material requirement list. Covers the DTO
        /// columns and the computed <c>status</c> token.
        /// </summary>
        private static ExpressionFilterMap<MaterialRequirementLineDto> BuildGridMap() => new ExpressionFilterMap<MaterialRequirementLineDto>()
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
            .Custom("status", (value, _, strategy, exclude) => strategy is not ("equalTo" or "is")
                ? null
                : (Expression<Func<MaterialRequirementLineDto, bool>>?)(value.ToLowerInvariant() switch
                {
                    "ok" => m => ((m.Status == MaterialStatus.Ok && !m.IsClosed && !m.IsNegative) != exclude),
                    "notok" => m => ((m.Status == MaterialStatus.NotOk && !m.IsClosed && !m.IsNegative) != exclude),
                    "closed" => m => (m.IsClosed != exclude),
                    "negative" => m => (m.IsNegative != exclude),
                    _ => null
                }), m => m.Status);

        #region Raw Data Class

        /// <summary>
        /// A flat row filled by the material requirements query and read only by
        /// ProcessMaterialRequirements and MapToLineDto. Members ending in Raw hold database
        /// encodings that MapToLineDto turns into booleans.
        /// </summary>
        private class MaterialRequirementRawData
        {
            // Identification
            public int WorkOrderId { get; set; }
            /// <summary>
            /// Position ids are matched by the WorkOrderPositionIds filter, which runs after the
            /// summary is built.
            /// </summary>
            public int WorkOrderPositionId { get; set; }
            public int BomLineId { get; set; }
            public int DisplayLineNumber { get; set; }
            public string? PositionText { get; set; }
            /// <summary>
            /// Copied to the DTO unchanged; barcode resolution searches the position table rather
            /// than this value.
            /// </summary>
            public string? Barcode { get; set; }

            // Work Order info
            public string? WorkOrderNumber { get; set; }
            public string? CustomerCode { get; set; }
            public string? CustomerName { get; set; }
            public string? ProjectCode { get; set; }
            /// <summary>
            /// Forms part of the grouping key together with item, warehouse and variant fields.
            /// </summary>
            public int? BranchId { get; set; }
            public string? BranchName { get; set; }

            // Item info
            public string? ItemDescription { get; set; }
            public string? DrawingNumber { get; set; }
            /// <summary>
            /// Version, short variant and routing index also keep grouped rows apart.
            /// </summary>
            public string? Version { get; set; }
            public string? ShortVariant { get; set; }
            public int? VariantRoutingIndex { get; set; }
            public string? UnitOfMeasure { get; set; }
            /// <summary>
            /// Only the exact value "Y" maps to true; "y", null or anything else maps to false.
            /// </summary>
            public string? ManagedBySerialNumberRaw { get; set; }
            public string? ManagedByBatchNumberRaw { get; set; }
            public string? SupplierCode { get; set; }

            // Quantities
            public decimal RawRequiredQuantity { get; set; }
            /// <summary>
            /// A null value is treated as 0 before mapping.
            /// </summary>
            public decimal? AssemblyQuantity { get; set; }
            /// <summary>
            /// Subtracted from the rounded requirement to give the open quantity, and counted
            /// toward coverage.
            /// </summary>
            public decimal BookedQuantity { get; set; }
            /// <summary>
            /// Subtracted again before the shortage test, and from the DTO's OpenQuantity.
            /// </summary>
            public decimal ReservedQuantity { get; set; }
            public decimal TransferredQuantity { get; set; }
            /// <summary>
            /// Reported net of TransferredQuantity, floored at 0: a request of 10 with 4
            /// transferred gives 6, and with 12 transferred gives 0.
            /// </summary>
            public decimal TransferRequestQuantity { get; set; }
            public decimal OrderedQuantity { get; set; }
            /// <summary>
            /// Added into the DTO's OrderedQuantity and also kept on its own as RequestedQuantity.
            /// </summary>
            public decimal RequestedQuantity { get; set; }

            // Warehouse info
            public string? WarehouseCode { get; set; }
            public string? BinCode { get; set; }
            public decimal StockInDefaultWarehouse { get; set; }
            /// <summary>
            /// Compared with the open quantity for the status and used to cap stock's share of
            /// coverage; in grouped mode the first row's value is kept.
            /// </summary>
            public decimal TotalAvailableStock { get; set; }
            public decimal StagingAreaStock { get; set; }
            public decimal TotalReservations { get; set; }
            public decimal OnOrderQuantity { get; set; }
            public decimal CommittedQuantity { get; set; }
            public int? LeadTimeDays { get; set; }
            public DateTime? PurchaseDeliveryDate { get; set; }

            // Assembly info
            public string ItemCode { get; set; } = string.Empty;
            public string? AssemblyItemCode { get; set; }
            public string? AssemblyItemName { get; set; }
            public string? AssemblyDrawingNumber { get; set; }
            /// <summary>
            /// Follows the same "Y" convention as the item's own flags.
            /// </summary>
            public string? AssemblyManagedBySerialNumberRaw { get; set; }
            public string? AssemblyManagedByBatchNumberRaw { get; set; }

            // Operation info
            public int OperationId { get; set; }
            public string? OperationDescription { get; set; }
            public DateTime? OperationStartDate { get; set; }
            public DateTime? RequiredDate { get; set; }
            /// <summary>
            /// The DTO's RequiredDate is this date, or LastOperationDate when this one is null.
            /// </summary>
            public DateTime? FirstOperationDate { get; set; }
            public DateTime? LastOperationDate { get; set; }

            // Variant dimensions
            public decimal? Dimension1 { get; set; }
            /// <summary>
            /// The dimensions enter the grouping key, where null values render as empty text.
            /// </summary>
            public decimal? Dimension2 { get; set; }
            public decimal? Dimension3 { get; set; }

            // Purchase conversion
            public string? PurchaseUnitOfMeasure { get; set; }
            /// <summary>
            /// A value of 0 or less becomes 1 on the DTO.
            /// </summary>
            public decimal PurchaseConversionFactor { get; set; }

            // Display flags
            public int IsClosedRaw { get; set; }
            /// <summary>
            /// Only the value 1 counts as true, as with IsClosedRaw.
            /// </summary>
            public int IsBookingAllowedRaw { get; set; }
            public int? ColorId { get; set; }
            public string? StatusIcon { get; set; }

            // Rounding
            public int? RoundType { get; set; }
            /// <summary>
            /// Read together with RoundType by ApplyRounding; if either is null, the quantity is
            /// rounded to six decimals.
            /// </summary>
            public int? RoundDecimals { get; set; }

            // Dont book scrap flag
            public int DontBookScrap { get; set; }

            // User fields
            public string? CustomField1 { get; set; }
            public string? CustomField2 { get; set; }
            public string? CustomField3 { get; set; }
            public string? CustomField4 { get; set; }
            public string? CustomField5 { get; set; }
            public string? CustomField6 { get; set; }
        }

        #endregion
    }
}
