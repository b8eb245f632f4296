/*
 * Builds a planning-pool snapshot for a horizon of days. It loads work-order positions, their
 * material lines and priority ranks, and turns them into position DTOs. It then loads stock, open
 * sales-order lines and open purchase-order lines, limited to the material item codes those
 * positions consume. Items and warehouses are loaded last because their codes come from the rows
 * already gathered. Every query is a no-tracking read through one shared context and is awaited
 * before the next starts.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.Views.PlanningPool;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.PlanningPool;

public partial class PlanningPoolService : IPlanningPoolRepository
{
    /// <summary>
    /// Upper bound of the clamp in GetPoolAsync; any requested horizon is forced into 1..90 days.
    /// </summary>
    internal const int MaxHorizonDays = 90;
    /// <summary>
    /// Rank that PriorityOf returns when a priority code is neither in the rank table nor an
    /// integer.
    /// </summary>
    internal const int UnknownPriority = 99;

    /// <summary>
    /// Compared against the purchase-order Canceled and Confirmed fields.
    /// </summary>
    private const string Yes = "Y";
    /// <summary>
    /// Status value required on both the document line and its header for sales and purchase lines
    /// to count.
    /// </summary>
    private const string Open = "O";
    /// <summary>
    /// A priority counts as immediate only when its ImmediateOrder field equals this value exactly.
    /// </summary>
    private const string ImmediateOrderFlag = "J";
    /// <summary>
    /// Date-only format used by Day for every date string in the pool.
    /// </summary>
    private const string IsoDay = "yyyy-MM-dd";

    private readonly BeasDbContext beasContext;

    public PlanningPoolService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<PlanningPoolDto> GetPoolAsync(int horizonDays, CancellationToken cancellationToken)
    {
        // Local date at midnight, so the horizon arithmetic below works on whole days.
        var today = DateTime.Today;
        // Example: horizonDays 7 on day D gives D+8 at midnight, and the query's strict < keeps
        // anything starting on D+7. An input of 0 becomes 1 (D+2), and 500 becomes 90 (D+91).
        // There is no lower bound, so positions that started in the past are included.
        var horizonEnd = today.AddDays(Math.Clamp(horizonDays, 1, MaxHorizonDays) + 1);

        var positions = await LoadPositionsAsync(horizonEnd, cancellationToken);
        // Needs the positions first, because it queries only their DocEntry values.
        var components = await LoadComponentsAsync(positions, cancellationToken);
        // Distinct material codes drive the stock, commitment and receipt queries; produced items
        // are added only for the item lookup.
        var materialCodes = components.Select(c => c.ItemCode).Distinct().ToList();
        var priorityRanks = await LoadPriorityRanksAsync(cancellationToken);

        var pool = new PlanningPoolDto
        {
            PlanningDate = Day(today),
            Positions = BuildPositions(positions, components, priorityRanks),
            Stock = await LoadStockAsync(materialCodes, cancellationToken),
            Commitments = await LoadCommitmentsAsync(materialCodes, cancellationToken),
            Receipts = await LoadReceiptsAsync(materialCodes, cancellationToken)
        };

        // Item codes from both produced positions and consumed materials; empty and duplicate
        // codes are removed in LoadItemsAsync.
        pool.Items = await LoadItemsAsync(positions.Select(p => p.ItemCode).Concat(materialCodes), cancellationToken);
        // Must run after the initializer, since it reads pool.Positions and pool.Stock to collect
        // warehouse codes.
        pool.Warehouses = await LoadWarehousesAsync(pool, cancellationToken);

        return pool;
    }

    // --- operation positions --------------------------------------------------

    /// All positions of work orders that are not closed, not overhead and not hidden,
    /// and that have an unclosed position starting inside the horizon.
    private Task<List<PositionRow>> LoadPositionsAsync(DateTime horizonEnd, CancellationToken cancellationToken)
    {
        return BuildPositionsQuery(horizonEnd).ToListAsync(cancellationToken);
    }

    // --- priorities -----------------------------------------------------------

    private async Task<Dictionary<string, int>> LoadPriorityRanksAsync(CancellationToken cancellationToken)
    {
        // Loads every priority. The immediate flag is computed in the query, so RankPriorities
        // sees a plain bool.
        var priorities = await beasContext.Priorities
            .AsNoTracking()
            .Select(p => new PriorityRow
            {
                Code = p.PriorityId,
                Immediate = p.ImmediateOrder == ImmediateOrderFlag,
                CapacityUtilizationPercent = p.CapacityUtilizationPercent
            })
            .ToListAsync(cancellationToken);

        return RankPriorities(priorities);
    }

    /// Ranks priorities so the most urgent sorts first: immediate-order
    /// priorities before others, then by capacity-utilization percent, ascending.
    internal static Dictionary<string, int> RankPriorities(List<PriorityRow> priorities)
    {
        // Example: A (immediate, 50), B (not immediate, 10), C (immediate, 20) rank C=1, A=2, B=3.
        // The ordinal tie-break keeps ranks stable when flag and percent are equal. Codes are
        // trimmed after numbering, so two codes that match once trimmed keep the first, lower
        // rank, and the other rank number stays unused.
        return priorities
            .OrderByDescending(p => p.Immediate)
            .ThenBy(p => p.CapacityUtilizationPercent)
            .ThenBy(p => p.Code, StringComparer.Ordinal)
            .Select((p, index) => (Code: p.Code.Trim(), Rank: index + 1))
            .GroupBy(p => p.Code)
            .ToDictionary(g => g.Key, g => g.First().Rank);
    }

    // --- queries ---------------------------------------------------------------

    internal IQueryable<PositionRow> BuildPositionsQuery(DateTime horizonEnd)
    {
        // Subquery of DocEntry values for orders that have at least one qualifying position. The
        // date falls back from actual start to planned start to end date. A position whose three
        // dates are all null cannot satisfy the comparison. Null Overhead and Unvisible count as
        // 0.
        var workOrdersInHorizon = beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.Header != null
                        && !p.Closed
                        && p.Header.Closed == false
                        && (p.Header.Overhead ?? 0) == 0
                        && (p.Header.Unvisible ?? 0) == 0
                        && (p.StartDate ?? p.StartDatePlanned ?? p.EndDate) < horizonEnd)
            .Select(p => p.DocEntry)
            .Distinct();

        // Takes every position of the qualifying orders, including closed ones and ones beyond the
        // horizon, so parent and source links can resolve within the whole order. It is sorted by
        // order, then line, and BuildPositions keeps that order.
        return beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => workOrdersInHorizon.Contains(p.DocEntry))
            .OrderBy(p => p.DocEntry)
            .ThenBy(p => p.LineNumber)
            .Select(p => new PositionRow
            {
                DocEntry = p.DocEntry,
                LineNumber = p.LineNumber,
                ParentLineNumber = p.ParentLineNumber,
                ParentBomLineId = p.ParentOperationId,
                ItemCode = p.ItemCode ?? "",
                QuantityPlanned = p.QuantityPlanned ?? 0m,
                QuantityMade = p.QuantityMade ?? 0m,
                StartDate = p.StartDate ?? p.StartDatePlanned,
                EndDate = p.EndDate ?? p.DeliveryDate,
                Closed = p.Closed,
                Approved = (p.Confirmed ?? 0) == 1,
                TimeBooked = (p.Header!.ReceiptCount ?? 0) > 0,
                PriorityId = p.Header!.PriorityId,
                WarehouseCode = p.WarehouseCode ?? "",
                SalesOrderDocNum = p.Header!.SalesOrderDocNum,
                CustomerName = p.Header!.CustomerName,
                WorkOrderType = p.Header!.Type
            });
    }

    private async Task<List<ComponentRow>> LoadComponentsAsync(List<PositionRow> positions, CancellationToken cancellationToken)
    {
        var docEntries = positions.Select(p => p.DocEntry).Distinct().ToList();
        // With no positions there are no orders to match, so the material query is skipped.
        if (docEntries.Count == 0)
        {
            return new List<ComponentRow>();
        }

        return await BuildComponentsQuery(docEntries).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The material lines of the given orders with the start of the operation they are issued to:
    /// required and issued in the warehouse unit, the producing position (ZU_BELPOS_ID) as source.
    /// </summary>
    private IQueryable<ComponentRow> BuildComponentsQuery(List<int> docEntries)
    {
        // Only material lines with an item code are loaded. OperationStart is a correlated lookup
        // of the routing row with the same order, line and operation id; it stays null when no
        // such row exists.
        return beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(m => docEntries.Contains(m.DocEntry) && m.ItemCode != null)
            .Select(m => new ComponentRow
            {
                DocEntry = m.DocEntry,
                LineNumber = m.LineNumber,
                BomLineId = m.BomLineId,
                SourceLineNumber = m.ToLineNumber,
                ItemCode = m.ItemCode!,
                Required = m.TotalQuantityWarehouseUnit ?? 0m,
                Issued = m.BookedQuantity ?? 0m,
                WarehouseCode = m.WarehouseCode ?? "",
                DeliveryDate = m.DeliveryDate,
                OperationStart = beasContext.WorkOrderRoutings
                    .Where(o => o.DocEntry == m.DocEntry && o.LineNumber == m.LineNumber && o.PosId == m.OperationId)
                    .Select(o => o.StartDate)
                    .FirstOrDefault(),
                SortId = m.SortId ?? 0
            })
            .OrderBy(c => c.DocEntry).ThenBy(c => c.LineNumber).ThenBy(c => c.BomLineId);
    }

    // --- pool assembly ----------------------------------------------------------

    internal static List<PlanningPoolPositionDto> BuildPositions(
        List<PositionRow> positions,
        List<ComponentRow> components,
        IReadOnlyDictionary<string, int> priorityRanks)
    {
        // Positions with neither an actual nor a planned start are dropped. Because they are also
        // missing from positionKeys, links pointing to them become null.
        var eligible = positions.Where(p => p.StartDate.HasValue).ToList();
        // A position with no material lines gets an empty sequence from this lookup, not an error.
        var componentsByPosition = components.ToLookup(c => (c.DocEntry, c.LineNumber));
        // Parent and source references are emitted only when they point at a position in this
        // output.
        var positionKeys = eligible.Select(p => (p.DocEntry, p.LineNumber)).ToHashSet();
        // Children are keyed by parent line and parent BOM line, so a material line can find the
        // position that produces it.
        var childrenByParentLine = eligible.ToLookup(p => (p.DocEntry, p.ParentLineNumber, p.ParentBomLineId));

        return eligible
            .Select(p => BuildPosition(p, componentsByPosition[(p.DocEntry, p.LineNumber)].ToList(), positionKeys, childrenByParentLine, priorityRanks))
            .ToList();
    }

    private static PlanningPoolPositionDto BuildPosition(
        PositionRow position,
        List<ComponentRow> components,
        HashSet<(int DocEntry, int LineNumber)> positionKeys,
        ILookup<(int DocEntry, int? ParentLineNumber, int? ParentBomLineId), PositionRow> childrenByParentLine,
        IReadOnlyDictionary<string, int> priorityRanks)
    {
        // The start is non-null here because BuildPositions filtered on StartDate.HasValue.
        var start = position.StartDate!.Value.Date;
        // A missing end falls back to start. An end before start is raised to start below (start
        // day 10, end day 8 gives end day 10).
        var end = (position.EndDate ?? start).Date;

        return new PlanningPoolPositionDto
        {
            DocEntry = position.DocEntry,
            Position = position.LineNumber,
            ParentPosition = position.ParentLineNumber is > 0 && positionKeys.Contains((position.DocEntry, position.ParentLineNumber.Value))
                ? position.ParentLineNumber
                : null,
            ItemCode = position.ItemCode,
            Quantity = position.QuantityPlanned,
            StartDate = Day(start),
            EndDate = Day(end < start ? start : end),
            Status = StatusOf(position),
            Priority = PriorityOf(position.PriorityId, priorityRanks),
            PriorityCode = position.PriorityId?.Trim() ?? "",
            Warehouse = position.WarehouseCode,
            Reference = ReferenceOf(position),
            HasMaterialList = components.Count > 0 || position.Closed,
            Components = components
                .Where(c => c.Required > 0m)
                .OrderBy(c => c.SortId)
                .ThenBy(c => c.BomLineId)
                .Select(c => new PlanningPoolComponentDto
                {
                    LineNumber = c.BomLineId,
                    ItemCode = c.ItemCode,
                    QuantityPerUnit = position.QuantityPlanned == 0m
                        ? 0m
                        : Math.Round(c.Required / position.QuantityPlanned, 6),
                    Quantity = Math.Round(c.Required, 6),
                    Issued = c.Issued,
                    Warehouse = c.WarehouseCode,
                    NeedDate = Day((c.DeliveryDate ?? c.OperationStart ?? start).Date),
                    SourcePosition = SourcePositionOf(position, c, positionKeys, childrenByParentLine)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Resolves which position supplies a component. An explicit positive source line that is
    /// emitted wins. Otherwise it takes the first child position whose parent line is this position
    /// and whose parent BOM line is the component's BomLineId, which is the lowest line number
    /// because eligible rows stay in line order. It returns null when neither exists.
    /// </summary>
    private static int? SourcePositionOf(
        PositionRow position,
        ComponentRow component,
        HashSet<(int DocEntry, int LineNumber)> positionKeys,
        ILookup<(int DocEntry, int? ParentLineNumber, int? ParentBomLineId), PositionRow> childrenByParentLine)
    {
        if (component.SourceLineNumber is > 0
            && positionKeys.Contains((position.DocEntry, component.SourceLineNumber.Value)))
        {
            return component.SourceLineNumber;
        }

        var child = childrenByParentLine[(position.DocEntry, position.LineNumber, component.BomLineId)]
            .FirstOrDefault();
        return child?.LineNumber;
    }

    // --- derived values ------------------------------------------------------

    internal static string StatusOf(PositionRow position)
    {
        // The checks run in order. Example: planned 10 and made 10 gives Completed. With planned
        // 0, made 5 skips this check because of the planned > 0 guard and becomes Started.
        if (position.Closed || (position.QuantityPlanned > 0m && position.QuantityMade >= position.QuantityPlanned))
        {
            return "Completed";
        }

        // Any made quantity, or any booked time on the order, counts as started even with nothing
        // produced.
        if (position.QuantityMade > 0m || position.TimeBooked)
        {
            return "Started";
        }

        // Untouched positions are split only by the approval flag.
        return position.Approved ? "Released" : "Planned";
    }

    internal static int PriorityOf(string? priorityId, IReadOnlyDictionary<string, int> priorityRanks)
    {
        // Trimmed to match the trimmed keys from RankPriorities; a null id goes through the same
        // lookup as an empty code.
        var code = priorityId?.Trim() ?? "";
        if (priorityRanks.TryGetValue(code, out var rank))
        {
            return rank;
        }

        // Fallback for codes without a rank: "5" gives 5, "-3" gives -3, and a non-numeric code
        // gives UnknownPriority.
        return int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out var numeric)
            ? numeric
            : UnknownPriority;
    }

    private static string ReferenceOf(PositionRow position)
    {
        var customer = position.CustomerName?.Trim() ?? "";
        // With a positive sales order number, the result is "number · customer" or just the
        // number. Otherwise it is the customer, else the trimmed work-order type, which can be
        // null.
        if (position.SalesOrderDocNum is > 0)
        {
            return customer.Length > 0
                ? $"{position.SalesOrderDocNum} · {customer}"
                : position.SalesOrderDocNum.Value.ToString(CultureInfo.InvariantCulture);
        }

        return customer.Length > 0 ? customer : position.WorkOrderType?.Trim();
    }

    /// <summary>
    /// Invariant culture keeps the output independent of the server culture; the format drops the
    /// time part.
    /// </summary>
    private static string Day(DateTime date) => date.ToString(IsoDay, CultureInfo.InvariantCulture);

    // --- material pool ---------------------------------------------------------

    private async Task<List<PlanningPoolStockDto>> LoadStockAsync(List<string> materialCodes, CancellationToken cancellationToken)
    {
        // With no material codes, the stock query and the two document-line queries below are
        // skipped and return empty lists.
        if (materialCodes.Count == 0)
        {
            return new List<PlanningPoolStockDto>();
        }

        // One row per item and warehouse record; a null on-hand becomes 0.
        return await beasContext.ItemWarehouses.AsNoTracking()
            .Where(s => materialCodes.Contains(s.ItemCode))
            .Select(s => new PlanningPoolStockDto
            {
                ItemCode = s.ItemCode,
                Warehouse = s.WhsCode,
                OnHand = s.OnHand ?? 0m
            })
            .ToListAsync(cancellationToken);
    }

    private async Task<List<PlanningPoolCommitmentDto>> LoadCommitmentsAsync(List<string> materialCodes, CancellationToken cancellationToken)
    {
        if (materialCodes.Count == 0)
        {
            return new List<PlanningPoolCommitmentDto>();
        }

        // Open quantity of open lines on open sales orders, positive only. A null document number
        // becomes 0 and a null warehouse becomes empty.
        var lines = await beasContext.SalesOrderLines.AsNoTracking()
            .Join(beasContext.SalesOrders.AsNoTracking(),
                line => line.DocEntry,
                order => order.DocEntry,
                (line, order) => new { line, order })
            .Where(x => x.line.ItemCode != null
                        && materialCodes.Contains(x.line.ItemCode)
                        && x.line.LineStatus == Open
                        && x.order.DocStatus == Open
                        && (x.line.OpenQuantity ?? 0m) > 0m)
            .Select(x => new DocumentLineRow
            {
                ItemCode = x.line.ItemCode!,
                Warehouse = x.line.WhsCode ?? "",
                Quantity = x.line.OpenQuantity ?? 0m,
                DocNum = x.order.DocNum ?? 0,
                CardName = x.order.CardName
            })
            .ToListAsync(cancellationToken);

        // The reference text is built in memory from the loaded rows.
        return lines
            .Select(l => new PlanningPoolCommitmentDto
            {
                ItemCode = l.ItemCode,
                Warehouse = l.Warehouse,
                Quantity = l.Quantity,
                Reference = DocumentReference(l.DocNum, l.CardName)
            })
            .ToList();
    }

    private async Task<List<PlanningPoolReceiptDto>> LoadReceiptsAsync(List<string> materialCodes, CancellationToken cancellationToken)
    {
        if (materialCodes.Count == 0)
        {
            return new List<PlanningPoolReceiptDto>();
        }

        // Like the sales query, but it also excludes canceled orders, treating a null Canceled as
        // not canceled. Rows are sorted by document number, then line.
        var orders = await beasContext.PurchaseOrderLines.AsNoTracking()
            .Join(beasContext.PurchaseOrders.AsNoTracking(),
                line => line.DocEntry,
                order => order.DocEntry,
                (line, order) => new { line, order })
            .Where(x => x.line.ItemCode != null
                        && materialCodes.Contains(x.line.ItemCode)
                        && x.line.LineStatus == Open
                        && x.order.DocStatus == Open
                        && (x.order.Canceled ?? "") != Yes
                        && (x.line.OpenQuantity ?? 0m) > 0m)
            .OrderBy(x => x.order.DocNum)
            .ThenBy(x => x.line.LineNum)
            .Select(x => new DocumentLineRow
            {
                ItemCode = x.line.ItemCode!,
                Warehouse = x.line.WarehouseCode ?? "",
                Quantity = x.line.OpenQuantity ?? 0m,
                Date = x.line.ShipDate ?? x.order.DocDueDate,
                DocNum = x.order.DocNum,
                CardName = x.order.CardName,
                Confirmed = x.order.Confirmed
            })
            .ToListAsync(cancellationToken);

        // Lines with neither date are dropped here, after loading. Confirmed is true only for the
        // exact Yes value.
        return orders
            .Where(l => l.Date.HasValue)
            .Select(l => new PlanningPoolReceiptDto
            {
                Document = l.DocNum.ToString(CultureInfo.InvariantCulture),
                Vendor = l.CardName ?? "",
                ItemCode = l.ItemCode,
                Warehouse = l.Warehouse,
                Quantity = l.Quantity,
                Date = Day(l.Date!.Value.Date),
                Confirmed = l.Confirmed == Yes
            })
            .ToList();
    }

    private static string DocumentReference(int docNum, string? partner)
    {
        var number = docNum.ToString(CultureInfo.InvariantCulture);
        // A null or whitespace partner yields the number alone; otherwise it is "number · trimmed
        // partner".
        return string.IsNullOrWhiteSpace(partner) ? number : $"{number} · {partner!.Trim()}";
    }

    private async Task<List<PlanningPoolItemDto>> LoadItemsAsync(IEnumerable<string> itemCodes, CancellationToken cancellationToken)
    {
        // Positions without an item code were mapped to "" by the query, so empty codes are
        // removed here. Distinct removes codes that occur both as produced item and as material.
        var codes = itemCodes.Where(c => c.Length > 0).Distinct().ToList();
        if (codes.Count == 0)
        {
            return new List<PlanningPoolItemDto>();
        }

        return await beasContext.Items.AsNoTracking()
            .Where(i => codes.Contains(i.ItemCode))
            .Select(i => new PlanningPoolItemDto
            {
                ItemCode = i.ItemCode,
                ItemName = i.ItemName ?? "",
                Uom = i.InventoryUoMCode ?? ""
            })
            .ToListAsync(cancellationToken);
    }

    private async Task<List<PlanningPoolWarehouseDto>> LoadWarehousesAsync(PlanningPoolDto pool, CancellationToken cancellationToken)
    {
        // Warehouse codes come from positions, components and stock only, not from commitments or
        // receipts. Empty codes are removed.
        var codes = pool.Positions.Select(p => p.Warehouse)
            .Concat(pool.Positions.SelectMany(p => p.Components).Select(c => c.Warehouse))
            .Concat(pool.Stock.Select(s => s.Warehouse))
            .Where(c => c.Length > 0)
            .Distinct()
            .ToList();
        if (codes.Count == 0)
        {
            return new List<PlanningPoolWarehouseDto>();
        }

        return await beasContext.Warehouses.AsNoTracking()
            .Where(w => codes.Contains(w.WhsCode))
            .OrderBy(w => w.WhsCode)
            .Select(w => new PlanningPoolWarehouseDto
            {
                Code = w.WhsCode,
                Name = w.WhsName ?? ""
            })
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Flat projection of one work-order position joined with its header fields, as built by
    /// BuildPositionsQuery.
    /// </summary>
    internal sealed class PositionRow
    {
        public int DocEntry { get; set; }
        public int LineNumber { get; set; }
        public int? ParentLineNumber { get; set; }
        public int? ParentBomLineId { get; set; }
        public string ItemCode { get; set; } = "";
        public decimal QuantityPlanned { get; set; }
        public decimal QuantityMade { get; set; }
        /// <summary>
        /// Actual start, else planned start; null rows are dropped in BuildPositions.
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Actual end, else delivery date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public bool Closed { get; set; }
        public bool Approved { get; set; }
        public bool TimeBooked { get; set; }
        public string? PriorityId { get; set; }
        public string WarehouseCode { get; set; } = "";
        public int? SalesOrderDocNum { get; set; }
        public string? CustomerName { get; set; }
        public string? WorkOrderType { get; set; }
    }

    /// <summary>
    /// Input to RankPriorities; RankPriorities takes Code and trims it.
    /// </summary>
    internal sealed class PriorityRow
    {
        public string Code { get; set; } = "";
        public bool Immediate { get; set; }
        public decimal CapacityUtilizationPercent { get; set; }
    }

    /// <summary>
    /// One material line of a work-order position, with the start of the routing operation it is
    /// issued to.
    /// </summary>
    internal sealed class ComponentRow
    {
        public int DocEntry { get; set; }
        public int LineNumber { get; set; }
        public int BomLineId { get; set; }
        /// <summary>
        /// Explicit producing line, preferred by SourcePositionOf when positive and emitted.
        /// </summary>
        public int? SourceLineNumber { get; set; }
        public string ItemCode { get; set; } = "";
        public decimal Required { get; set; }
        public decimal Issued { get; set; }
        public string WarehouseCode { get; set; } = "";
        public DateTime? DeliveryDate { get; set; }
        public DateTime? OperationStart { get; set; }
        public int SortId { get; set; }
    }

    /// <summary>
    /// Shared row shape for sales and purchase lines; Date and Confirmed are set only by the
    /// purchase query.
    /// </summary>
    internal sealed class DocumentLineRow
    {
        public string ItemCode { get; set; } = "";
        public string Warehouse { get; set; } = "";
        public decimal Quantity { get; set; }
        public DateTime? Date { get; set; }
        public int DocNum { get; set; }
        public string? CardName { get; set; }
        public string? Confirmed { get; set; }
    }
}
