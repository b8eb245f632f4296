/*
 * Lists the external-production operations of work orders together with their purchasing state,
 * and raises SAP purchase orders or purchase order drafts for them. LoadExternalProductionAsync
 * reads operation rows from BuildQuery and drops the rows with the third flag set. ToLineAsync
 * then turns each remaining row into a line: it looks up the item and supplier, nets purchase
 * orders against returns to get the ordered quantity, picks a warehouse and works out why the line
 * is blocked. The lines are then summarized, sorted and paged. OrderAsync reloads one operation
 * through the same listing, validates the request, checks the posting period and posts the
 * document through SapClient, which needs the optional SAP client only at that step.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.CompanyInfo;
using BeasBusiness.Models.ExternalProduction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.PurchaseReturn;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.ExternalProduction
{
    public partial class ExternalProductionService : IExternalProductionRepository
    {
        /// <summary>
        /// The lookups in ToLineAsync, OrderedQuantityAsync, ResolveWarehouseAsync and OrderAsync
        /// read with AsNoTracking, so no entity they return is tracked by this context.
        /// </summary>
        private readonly BeasDbContext context;
        /// <summary>
        /// May be null; it is reached only through SapClient, so listing works without it and
        /// OrderAsync fails only after every refusal check has passed.
        /// </summary>
        private readonly ISapServiceLayerClient? sapClient;
        private readonly ILogger<ExternalProductionService> logger;

        /// <summary>
        /// Written to U_beas_type on the header of every posted order or draft.
        /// </summary>
        private const string ExternalProductionDocumentType = "PS";

        // Object type of a purchase order, set on a draft so SAP knows which document it becomes.
        private const int PurchaseOrderObjectType = 22;

        /// <summary>
        /// Flat projection of one work-order operation with its purchasing defaults; ToLineAsync
        /// converts it into a line, cleaning the codes and filling the defaults.
        /// </summary>
        private sealed class OperationRow
        {
            public int WorkOrderId { get; set; }
            public int WorkOrderPositionId { get; set; }
            public int OperationId { get; set; }
            public int? SortId { get; set; }
            /// <summary>
            /// A string of '0'/'1' characters read by IsFlagSet at 1-based positions.
            /// </summary>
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
            /// <summary>
            /// A null or zero factor is treated as 1 wherever it is divided or copied.
            /// </summary>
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
            /// Non-nullable; it is divided by the confirm factor to give the planned quantity in
            /// the purchase unit.
            /// </summary>
            public decimal PositionQuantity { get; set; }
        }

        /// <summary>
        /// A negative constant written into U_beas_fpq of each line that OrderAsync posts.
        /// </summary>
        private const decimal ExternalOperationMarker = -1m;

        /// <summary>
        /// sapClient may be null; this constructor stores it without checking.
        /// </summary>
        public ExternalProductionService(BeasDbContext context, ISapServiceLayerClient? sapClient, ILogger<ExternalProductionService> logger)
        {
            this.context = context;
            this.sapClient = sapClient;
            this.logger = logger;
        }

        /// <summary>
        /// Normalize runs before BuildQuery and before paging reads Page and PageSize, so both use
        /// the normalized values.
        /// </summary>
        public async Task<ExternalProductionResult> LoadExternalProductionAsync(ExternalProductionRequest request, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(request);
            request.Normalize();

            // IsFlagSet is a plain C# method, so the flag filter runs in memory after ToListAsync
            // rather than in SQL.
            List<OperationRow> rows = await BuildQuery(request).ToListAsync(cancellationToken);
            rows = rows
                .Where(r => !IsFlagSet(r.Flags, 3))
                .ToList();

            // Uses the first company row; with none the empty string is skipped by FirstNonEmpty,
            // so a line with no currency of its own gets a null Currency.
            string mainCurrency = await context.CompanyInfo.AsNoTracking()
                .Select(c => c.MainCurrency)
                .FirstOrDefaultAsync(cancellationToken) ?? "";

            var lines = new List<ExternalProductionLineDto>();
            // Each row issues several queries in turn: the item, the supplier, two ordered sums,
            // up to two warehouse lookups and the material check. They are awaited one after
            // another because a DbContext does not allow concurrent operations.
            foreach (OperationRow row in rows)
            {
                ExternalProductionLineDto line = await ToLineAsync(row, mainCurrency, cancellationToken);
                lines.Add(line);
            }

            // This filter has to wait for the lines, because IsFullyOrdered is known only once the
            // ordered quantity has been queried. Running it before Summarize makes the summary and
            // TotalCount describe the filtered set.
            if (request.OnlyShortage)
            {
                lines = lines.Where(l => !l.IsFullyOrdered).ToList();
            }

            // The summary covers all filtered lines, not just the page. Page 3 with PageSize 50
            // skips 100 sorted lines and takes the next 50.
            ExternalProductionSummary summary = Summarize(lines);
            List<ExternalProductionLineDto> page = Sort(lines, request.Sort)
                .Skip((request.Page - 1) * request.PageSize)
                .Take(request.PageSize)
                .ToList();

            return new ExternalProductionResult
            {
                Results = page,
                Summary = summary,
                TotalCount = lines.Count,
                Page = request.Page,
                PageSize = request.PageSize
            };
        }

        /// <summary>
        /// Builds the display line for one row and issues all of its per-row queries; blank codes
        /// skip the lookups that would use them.
        /// </summary>
        private async Task<ExternalProductionLineDto> ToLineAsync(OperationRow row, string mainCurrency, CancellationToken ct)
        {
            string purchaseItem = Clean(row.PurchaseItemCode);
            string supplier = Clean(row.SupplierCode);

            // Guards the division below: PositionQuantity 120 with factor 12 gives a planned
            // quantity of 10, and with a factor of null or 0 it stays 120.
            decimal unitFactor = row.ConfirmFactor is null || row.ConfirmFactor == 0 ? 1m : row.ConfirmFactor.Value;

            decimal plannedQuantity = row.PositionQuantity / unitFactor;
            decimal orderedQuantity = await OrderedQuantityAsync(row.WorkOrderId, row.WorkOrderPositionId, row.OperationId, ct);

            // A blank purchase item skips the lookup. When the item is missing, its name is null,
            // the unit falls back to nothing and the item default warehouse is not offered.
            var item = purchaseItem.Length == 0
                ? null
                : await context.Items.AsNoTracking()
                    .Where(i => i.ItemCode == purchaseItem)
                    .Select(i => new { i.ItemName, i.InventoryUoMCode, i.DefaultWarehouse })
                    .FirstOrDefaultAsync(ct);

            string? supplierName = supplier.Length == 0
                ? null
                : await context.BusinessPartners.AsNoTracking()
                    .Where(p => p.CardCode == supplier)
                    .Select(p => p.CardName)
                    .FirstOrDefaultAsync(ct);

            (string? description, string? longDescription) = SplitText(row.OperationText);

            // OpenQuantity is floored at zero: with planned 10, ordered 4 gives an open 6, while
            // ordered 12 gives 0 and IsFullyOrdered true. PricePer of null or 0 becomes 1, and the
            // other missing prices become 0.
            var line = new ExternalProductionLineDto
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

                SupplierCode = supplier.Length == 0 ? null : supplier,
                SupplierName = supplierName,
                PurchaseItemCode = purchaseItem.Length == 0 ? null : purchaseItem,
                PurchaseItemName = item?.ItemName,

                PlannedQuantity = plannedQuantity,
                OrderedQuantity = orderedQuantity,
                OpenQuantity = Math.Max(0m, plannedQuantity - orderedQuantity),
                IsFullyOrdered = orderedQuantity >= plannedQuantity,

                Unit = FirstNonEmpty(row.ConfirmUnit, item?.InventoryUoMCode),
                UnitFactor = unitFactor,
                Price = row.Price ?? 0m,
                PricePer = row.PricePer is null || row.PricePer == 0 ? 1m : row.PricePer.Value,
                Currency = FirstNonEmpty(row.Currency, mainCurrency),
                MinimumPrice = row.MinimumPrice ?? 0m,
                ShippingPrice = row.ShippingPrice ?? 0m,
                ShippingPricePer = row.ShippingPricePer ?? 0,

                DeliveryDate = row.DeliveryDate,
                WarehouseCode = await ResolveWarehouseAsync(row, item?.DefaultWarehouse, supplier, ct)
            };
            // A null OperationId on a material compares as 0, so operation 0 matches materials
            // that carry no operation.
            line.HasAssignedMaterial = await context.WorkOrderMaterials.AsNoTracking()
                .AnyAsync(m => m.DocEntry == row.WorkOrderId
                    && m.LineNumber == row.WorkOrderPositionId
                    && (m.OperationId ?? 0) == row.OperationId, ct);
            // Uses only the row's own supplier and item, so OrderAsync refuses any blocked line
            // before it looks at request overrides.
            line.BlockedReasonKey = BlockedReason(supplier, purchaseItem, item is not null);

            return line;
        }

        /// <summary>
        /// Sums Quantity of lines on purchase orders not cancelled with "Y" that point at this work
        /// order, position and operation and have a negative WoProduceQuantity, then subtracts the
        /// same sum over purchase returns. Orders of 10 and 5 with a return of 3 give 12. If
        /// returns exceed orders the result is negative, and Summarize counts that line as
        /// NotOrdered.
        /// </summary>
        private async Task<decimal> OrderedQuantityAsync(int workOrderId, int positionId, int operationId, CancellationToken ct)
        {
            decimal purchaseOrders = await context.PurchaseOrderLines.AsNoTracking()
                .Join(context.PurchaseOrders.AsNoTracking(), line => line.DocEntry, document => document.DocEntry,
                    (line, document) => new { line, document })
                .Where(x => x.document.Canceled != "Y"
                    && x.line.WoId == workOrderId
                    && x.line.WoPosId == positionId
                    && x.line.WoOperationId == operationId
                    && (x.line.WoProduceQuantity ?? 0m) < 0m)
                .SumAsync(x => x.line.Quantity ?? 0m, ct);

            // Returns to the supplier reduce the ordered quantity.
            decimal credits = await context.PurchaseReturnLines.AsNoTracking()
                .Join(context.PurchaseReturns.AsNoTracking(), line => line.DocEntry, document => document.DocEntry,
                    (line, document) => new { line, document })
                .Where(x => x.document.Canceled != "Y"
                    && x.line.WoId == workOrderId
                    && x.line.WoPosId == positionId
                    && x.line.WoOperationId == operationId
                    && (x.line.WoProduceQuantity ?? 0m) < 0m)
                .SumAsync(x => x.line.Quantity ?? 0m, ct);

            return purchaseOrders - credits;
        }

        /// <summary>
        /// Resolves the warehouse in this order: the operation warehouse, then the branch external
        /// warehouse assigned to the supplier, then one assigned to no supplier, then the item
        /// default, then the position warehouse. A null branch on either side compares as 0.
        /// </summary>
        private async Task<string?> ResolveWarehouseAsync(OperationRow row, string? itemDefault, string supplier, CancellationToken ct)
        {
            string onOperation = Clean(row.OperationWarehouse);
            if (onOperation.Length > 0)
            {
                return onOperation;
            }

            int branch = row.BranchId ?? 0;

            // An external warehouse of the branch assigned to the supplier comes first, then one
            // assigned to no supplier.
            if (supplier.Length > 0)
            {
                // Ordering by WhsCode makes the pick deterministic when several warehouses
                // qualify: the lowest code wins.
                string? assigned = await context.Warehouses.AsNoTracking()
                    .Where(w => (w.BPLid ?? 0) == branch && w.BeasLocked == "E" && w.BeasCardCode == supplier)
                    .OrderBy(w => w.WhsCode)
                    .Select(w => w.WhsCode)
                    .FirstOrDefaultAsync(ct);
                if (!string.IsNullOrWhiteSpace(assigned))
                {
                    return assigned.Trim();
                }
            }

            // Reached when the supplier is blank or has no warehouse assigned to it.
            string? unassigned = await context.Warehouses.AsNoTracking()
                .Where(w => (w.BPLid ?? 0) == branch && w.BeasLocked == "E"
                    && (w.BeasCardCode == null || w.BeasCardCode == ""))
                .OrderBy(w => w.WhsCode)
                .Select(w => w.WhsCode)
                .FirstOrDefaultAsync(ct);

            // FirstNonEmpty trims the candidates, so a code made only of blanks is skipped; if
            // every candidate is blank the result is null and OrderAsync later refuses the order.
            return FirstNonEmpty(unassigned, itemDefault, row.PositionWarehouse);
        }

        /// <summary>
        /// A missing supplier is checked before a missing item, so a line lacking both reports
        /// BLOCKED_NO_SUPPLIER; an existing item with a supplier yields null.
        /// </summary>
        private static string? BlockedReason(string supplier, string purchaseItem, bool itemExists)
        {
            if (supplier.Length == 0)
            {
                return "EXTERNAL_PRODUCTION.BLOCKED_NO_SUPPLIER";
            }

            if (purchaseItem.Length == 0)
            {
                return "EXTERNAL_PRODUCTION.BLOCKED_NO_ITEM";
            }

            return itemExists ? null : "EXTERNAL_PRODUCTION.BLOCKED_UNKNOWN_ITEM";
        }

        /// <summary>
        /// The counters can overlap. NotOrderable cuts across the other three, and a line with
        /// planned 0 and ordered 0 counts both as NotOrdered and FullyOrdered because 0 &gt;= 0.
        /// The counts need not add up to TotalOperations.
        /// </summary>
        private static ExternalProductionSummary Summarize(List<ExternalProductionLineDto> lines) => new()
        {
            TotalOperations = lines.Count,
            NotOrdered = lines.Count(l => l.OrderedQuantity <= 0m),
            PartiallyOrdered = lines.Count(l => l.OrderedQuantity > 0m && !l.IsFullyOrdered),
            FullyOrdered = lines.Count(l => l.IsFullyOrdered),
            NotOrderable = lines.Count(l => l.BlockedReasonKey is not null)
        };

        /// <summary>
        /// Without criteria, lines are ordered by work order, position, then SortId, falling back
        /// to OperationId. Otherwise the first criterion starts an OrderBy and each later one adds
        /// a ThenBy. The result is lazy and is enumerated by the Skip/Take of the caller.
        /// </summary>
        private static IEnumerable<ExternalProductionLineDto> Sort(List<ExternalProductionLineDto> lines, List<GridSort>? sort)
        {
            if (sort is null || sort.Count == 0)
            {
                return lines
                    .OrderBy(l => l.WorkOrderId)
                    .ThenBy(l => l.WorkOrderPositionId)
                    .ThenBy(l => l.SortId ?? l.OperationId);
            }

            IOrderedEnumerable<ExternalProductionLineDto>? ordered = null;
            foreach (GridSort criterion in sort)
            {
                // Keys are boxed as object, so the default comparer compares them through the
                // IComparable of their runtime type, and null sorts first in ascending order.
                Func<ExternalProductionLineDto, object?> key = SortKey(criterion.Selector);
                ordered = ordered is null
                    ? (criterion.Desc ? lines.OrderByDescending(key) : lines.OrderBy(key))
                    : (criterion.Desc ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }

            return ordered ?? lines.AsEnumerable();
        }

        /// <summary>
        /// Accepts only exact camelCase or PascalCase names; anything else, such as "WORKORDERID"
        /// or an empty string, sorts by WorkOrderId.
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

        // The free-text field carries the short text on its first line and whatever follows as the
        // long text.
        private static (string? Short, string? Long) SplitText(string? text)
        {
            // Trimming first means leading blank lines are dropped before the first break is
            // searched for.
            string cleaned = (text ?? "").Trim();
            if (cleaned.Length == 0)
            {
                return (null, null);
            }

            // "Paint\r\nRAL 9005" splits at index 5 into "Paint" and "RAL 9005". Only the first
            // break splits the text, so later lines stay in the long text with their breaks.
            int separator = cleaned.IndexOfAny(['\r', '\n']);
            if (separator < 0)
            {
                return (cleaned, null);
            }

            string first = cleaned[..separator].Trim();
            string rest = cleaned[separator..].Trim();
            return (first, rest.Length == 0 ? null : rest);
        }

        /// <summary>
        /// Positions are 1-based: "001" at position 3 checks flags[2] and is true, while a null or
        /// shorter string reads as not set.
        /// </summary>
        private static bool IsFlagSet(string? flags, int position) =>
            flags != null && flags.Length >= position && flags[position - 1] == '1';

        /// <summary>
        /// Turning null into an empty string lets callers test Length instead of checking for null.
        /// </summary>
        private static string Clean(string? value) => (value ?? "").Trim();

        /// <summary>
        /// Returns the first candidate that is non-blank after trimming, already trimmed, or null
        /// when every candidate is blank or the list is empty.
        /// </summary>
        private static string? FirstNonEmpty(params string?[] candidates)
        {
            foreach (string? candidate in candidates)
            {
                string cleaned = Clean(candidate);
                if (cleaned.Length > 0)
                {
                    return cleaned;
                }
            }

            return null;
        }

        /// <summary>
        /// Throws only when the service was built without a SAP client.
        /// </summary>
        private ISapServiceLayerClient SapClient => sapClient
            ?? throw new InvalidOperationException("SAP client not available.");

        /// <summary>
        /// Raise an external-operation order: a purchase order, or a purchase order draft when asked
        /// for. It is refused when the document date falls in a closed posting period.
        /// </summary>
        public async Task<ExternalProductionOrderResultDto> OrderAsync(
            int workOrderId,
            int workOrderPositionId,
            int operationId,
            ExternalProductionOrderRequest request,
            CancellationToken cancellationToken = default)
        {
            // Every refusal below returns a result with Ordered false instead of throwing; only a
            // missing DocEntry after posting throws.
            ArgumentNullException.ThrowIfNull(request);

            // Reusing the listing applies its flag filter and derived fields, so null means the
            // listing does not return this operation.
            ExternalProductionLineDto? operation = await LoadOneAsync(workOrderId, workOrderPositionId, operationId, cancellationToken);
            if (operation is null)
            {
                return Refuse("EXTERNAL_PRODUCTION.REFUSED_NOT_EXTERNAL", $"{workOrderId}/{workOrderPositionId}/{operationId}");
            }

            // Checked against the operation's own data before any request override, so supplying a
            // supplier or item in the request does not lift a block.
            if (operation.BlockedReasonKey is not null)
            {
                return Refuse(operation.BlockedReasonKey, operation.PurchaseItemCode ?? "");
            }

            // Zero and negative quantities are refused, and the detail uses current-culture
            // formatting.
            if (request.Quantity <= 0m)
            {
                return Refuse("EXTERNAL_PRODUCTION.REFUSED_QUANTITY", request.Quantity.ToString());
            }

            // A request value wins over the operation's default, which is why the supplier and
            // item are checked again and their existence is queried below.
            string supplier = FirstNonEmpty(request.SupplierCode, operation.SupplierCode) ?? "";
            if (supplier.Length == 0)
            {
                return Refuse("EXTERNAL_PRODUCTION.BLOCKED_NO_SUPPLIER", "");
            }

            string purchaseItem = FirstNonEmpty(request.PurchaseItemCode, operation.PurchaseItemCode) ?? "";
            if (purchaseItem.Length == 0)
            {
                return Refuse("EXTERNAL_PRODUCTION.BLOCKED_NO_ITEM", "");
            }

            bool itemExists = await context.Items.AsNoTracking()
                .AnyAsync(i => i.ItemCode == purchaseItem, cancellationToken);
            if (!itemExists)
            {
                return Refuse("EXTERNAL_PRODUCTION.BLOCKED_UNKNOWN_ITEM", purchaseItem);
            }

            bool supplierExists = await context.BusinessPartners.AsNoTracking()
                .AnyAsync(p => p.CardCode == supplier, cancellationToken);
            if (!supplierExists)
            {
                return Refuse("EXTERNAL_PRODUCTION.REFUSED_UNKNOWN_SUPPLIER", supplier);
            }

            // A request warehouse wins over the resolved one; it is not checked against the
            // warehouse table.
            string warehouse = FirstNonEmpty(request.WarehouseCode, operation.WarehouseCode) ?? "";
            if (warehouse.Length == 0)
            {
                return Refuse("EXTERNAL_PRODUCTION.REFUSED_NO_WAREHOUSE", purchaseItem);
            }

            // The delivery date is never earlier than the document date.
            DateTime documentDate = (request.DocumentDate ?? DateTime.Today).Date;
            // Falls back from the request date to the operation date and then to the document
            // date; .Date drops any time, and a date before the document date is raised to it.
            DateTime deliveryDate = (request.DeliveryDate ?? operation.DeliveryDate ?? documentDate).Date;
            if (deliveryDate < documentDate)
            {
                deliveryDate = documentDate;
            }

            // Runs after the dates are settled and checks only the document date.
            if (!await IsPostingPeriodOpenAsync(documentDate, cancellationToken))
            {
                return Refuse("EXTERNAL_PRODUCTION.REFUSED_PERIOD_CLOSED", documentDate.ToString("yyyy-MM-dd"));
            }

            // A request factor of null or 0 falls back to the operation's, and an operation factor
            // of 0 falls back to 1.
            decimal unitFactor = request.UnitFactor is { } supplied && supplied != 0
                ? supplied
                : (operation.UnitFactor == 0 ? 1m : operation.UnitFactor);

            // DocObjectCode is set only for drafts; for a purchase order it is null.
            var payload = new SapPurchaseOrderDto
            {
                CardCode = supplier,
                DocDate = documentDate.ToString("yyyy-MM-dd"),
                DocDueDate = deliveryDate.ToString("yyyy-MM-dd"),
                DocCurrency = FirstNonEmpty(request.Currency, operation.Currency),
                U_beas_type = ExternalProductionDocumentType,
                DocObjectCode = request.AsDraft ? PurchaseOrderObjectType : null,
                DocumentLines =
                [
                    new SapPurchaseOrderLineDto
                    {
                        // Quantity is the request's value, sent unconverted; the unit factor
                        // travels separately in U_anz_pack. UnitPrice falls back to the operation
                        // price, which is 0 when the row had none.
                        ItemCode = purchaseItem,
                        ItemDescription = FirstNonEmpty(request.Description, operation.Description),
                        Quantity = request.Quantity,
                        UnitPrice = request.Price ?? operation.Price,
                        Currency = FirstNonEmpty(request.Currency, operation.Currency),
                        WarehouseCode = warehouse,
                        MeasureUnit = FirstNonEmpty(request.Unit, operation.Unit),
                        ProjectCode = FirstNonEmpty(request.ProjectCode, operation.ProjectCode),
                        ShipDate = deliveryDate.ToString("yyyy-MM-dd"),
                        U_belnrid = workOrderId,
                        U_belposid = workOrderPositionId,
                        U_posid = operationId,
                        U_beas_fpq = ExternalOperationMarker,
                        U_anz_pack = unitFactor
                    }
                ]
            };

            // The chosen resource decides whether SAP creates a draft or a real purchase order.
            string resource = request.AsDraft ? "Drafts" : "PurchaseOrders";
            // The returned JsonDocument is disposed at the end of the method, after both ReadInt
            // calls.
            using var created = await SapClient.PostAndReadAsync(resource, payload);
            int? documentEntry = ReadInt(created, "DocEntry");
            // This throws instead of refusing because the document may already exist in SAP, so a
            // plain retry could create it twice.
            if (documentEntry is null)
            {
                throw new InvalidOperationException(
                    $"SAP accepted the {resource} document but returned no DocEntry; it may exist without being reported here.");
            }

            // Structured logging: the named placeholders are filled from the arguments in order.
            logger.LogInformation(
                "Ordered {Quantity} {Unit} of {ItemCode} from {Supplier} for external operation {WorkOrderId}/{PositionId}/{OperationId} as {Resource} {DocumentEntry}",
                request.Quantity, payload.DocumentLines[0].MeasureUnit, purchaseItem, supplier,
                workOrderId, workOrderPositionId, operationId, resource, documentEntry);

            // A draft does not count as ordered, so the figure stays as it was.
            decimal ordered = request.AsDraft
                ? operation.OrderedQuantity
                : await OrderedQuantityAsync(workOrderId, workOrderPositionId, operationId, cancellationToken);
            // OpenQuantity is measured against the planned quantity from the listing, floored at
            // zero; DocumentNumber is null if DocNum is missing or not an Int32.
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
        /// Filters the listing to a single operation and keeps the first line in default sort
        /// order; PageSize 2 still returns at most that first match.
        /// </summary>
        private async Task<ExternalProductionLineDto?> LoadOneAsync(
            int workOrderId, int workOrderPositionId, int operationId, CancellationToken ct)
        {
            ExternalProductionResult result = await LoadExternalProductionAsync(
                new ExternalProductionRequest
                {
                    WorkOrderId = workOrderId,
                    WorkOrderPositionId = workOrderPositionId,
                    OperationId = operationId,
                    PageSize = 2
                }, ct);

            return result.Results.FirstOrDefault();
        }

        /// <summary>
        /// True when some period whose status is not "Y" contains the date in its posting, due and
        /// tax ranges alike, all bounds inclusive.
        /// </summary>
        private async Task<bool> IsPostingPeriodOpenAsync(DateTime date, CancellationToken ct) =>
            await context.PostingPeriods.AsNoTracking()
                .AnyAsync(p => p.PeriodStatus != "Y"
                    && p.PostingDateFrom <= date && p.PostingDateTo >= date
                    && p.DueDateFrom <= date && p.DueDateTo >= date
                    && p.TaxDateFrom <= date && p.TaxDateTo >= date, ct);

        /// <summary>
        /// Carries a reason key and a detail value for the caller; DocumentEntry and the quantities
        /// stay at their defaults.
        /// </summary>
        private static ExternalProductionOrderResultDto Refuse(string reasonKey, string detail) => new()
        {
            Ordered = false,
            ReasonKey = reasonKey,
            ReasonDetail = detail
        };

        /// <summary>
        /// Returns null when the property is missing or is not an Int32, for example a string, a
        /// fraction or a number out of range.
        /// </summary>
        private static int? ReadInt(System.Text.Json.JsonDocument document, string property)
        {
            if (!document.RootElement.TryGetProperty(property, out var element) || !element.TryGetInt32(out int value))
            {
                return null;
            }

            return value;
        }
    }
}
