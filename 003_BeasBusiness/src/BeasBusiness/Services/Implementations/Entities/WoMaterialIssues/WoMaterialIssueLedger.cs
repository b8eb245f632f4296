/*
 * Keeps a working stock ledger for issuing materials to work orders, tracked per batch key and per
 * order line. The constructor totals each batch's net free quantity and each line's reservations,
 * then copies the incoming plan so that Assign changes only this ledger's list. Queries read the
 * plan live: a line first uses up its own reservation on a batch, and only the excess counts
 * against that batch's free stock. Available says how much a line may still take, Assign records
 * quantities, and FirstOverdrawn reports a batch whose free stock the plan exceeds.
 */
using BeasBusiness.Models.WoMaterialIssue;

namespace BeasBusiness.Services.Implementations.Entities.WoMaterialIssues;

/// <summary>
/// Робочий облік запасу для видачі матеріалів на виробничі замовлення:
/// вільний залишок по кожній партії та власні резерви рядків замовлень.
/// Тримає копію плану видачі, до якого додаються розподілені кількості.
/// </summary>
internal sealed class WoMaterialIssueLedger
{
    private readonly List<WoMaterialIssuePlanLineDto> plan;
    /// <summary>
    /// Net free quantity per batch. It can be negative when a row's Reserved exceeds its Stock, so
    /// readers clamp it at zero.
    /// </summary>
    private readonly Dictionary<StockKey, decimal> free = new();
    /// <summary>
    /// Reservations keyed by order line and batch, so a line reserved on several batches has one
    /// entry for each batch.
    /// </summary>
    private readonly Dictionary<(LineKey Line, StockKey Stock), decimal> ownReserved = new();

    public WoMaterialIssueLedger(
        IEnumerable<WoMaterialIssueStockSourceDto> stock,
        IEnumerable<LineReservation> reservations,
        IEnumerable<WoMaterialIssuePlanLineDto> plan)
    {
        foreach (var row in stock)
        {
            var key = StockKey.Of(row);
            // Rows that normalise to the same key add up. Stock 10 with Reserved 3, plus Stock 5
            // with Reserved 0, gives 12.
            free[key] = free.GetValueOrDefault(key) + row.Stock - row.Reserved;
        }

        foreach (var item in reservations)
            ownReserved[(item.Line, item.Stock)] = ownReserved.GetValueOrDefault((item.Line, item.Stock)) + item.Quantity;

        // Each line is copied so that quantity increments in Assign never reach the caller's DTOs.
        this.plan = plan.Select(Copy).ToList();
    }

    public IReadOnlyList<WoMaterialIssuePlanLineDto> Plan => plan;

    /// <summary>Скільки власного резерву цього рядка припадає на цю партію.</summary>
    public decimal ReservedFor(LineKey line, StockKey key)
        => ownReserved.GetValueOrDefault((line, key));

    /// <summary>Усі резерви рядків замовлення на цій партії.</summary>
    public decimal ReservedForOrder(int workOrderId, StockKey key)
        => ownReserved.Where(r => r.Key.Line.WorkOrderId == workOrderId && r.Key.Stock == key).Sum(r => r.Value);

    /// <summary>Скільки вже записано в план саме цьому рядку по цій партії.</summary>
    public decimal AssignedTo(LineKey line, StockKey key)
        => plan.Where(p => LineKey.Of(p) == line && StockKey.Of(p) == key).Sum(p => p.Quantity);

    public decimal AssignedTo(LineKey line)
        => plan.Where(p => LineKey.Of(p) == line).Sum(p => p.Quantity);

    /// <summary>
    /// Quantity on this batch planned for every other line, whether it comes from their
    /// reservations or from free stock.
    /// </summary>
    public decimal AssignedToOthers(LineKey line, StockKey key)
        => plan.Where(p => LineKey.Of(p) != line && StockKey.Of(p) == key).Sum(p => p.Quantity);

    // ── що доступно рядку ────────────────────────────────────
    /// <summary>Залишок власного резерву рядка по цій партії, ще не використаний у плані.</summary>
    public decimal OwnReservationLeft(LineKey line, StockKey key)
        => Math.Max(0, ReservedFor(line, key) - AssignedTo(line, key));

    /// <summary>
    /// With an own reserve of 4 and 1 already planned, plus free stock of 10 with 8 taken by all
    /// lines, the result is 3 + 2 = 5.
    /// </summary>
    public decimal Available(LineKey line, StockKey key)
        => OwnReservationLeft(line, key) + FreeLeft(key);

    public void Assign(LineKey line, WoMaterialIssueStockSourceDto row, decimal quantity, string version)
    {
        var key = StockKey.Of(row);
        // Keys are value-equal records, so repeated assignments to the same line and batch merge
        // into one entry that keeps the first entry's Version and DistNumber.
        var existing = plan.FirstOrDefault(p => LineKey.Of(p) == line && StockKey.Of(p) == key);
        if (existing is not null)
        {
            existing.Quantity += quantity;
            return;
        }

        plan.Add(new WoMaterialIssuePlanLineDto
        {
            WorkOrderId = line.WorkOrderId,
            WorkOrderPositionId = line.WorkOrderPositionId,
            BomLineId = line.BomLineId,
            ItemCode = key.ItemCode,
            WarehouseCode = key.WarehouseCode,
            BinCode = key.BinCode,
            Rfid = key.Rfid,
            SysNumber = key.SysNumber,
            DistNumber = row.DistNumber,
            Version = version,
            Quantity = quantity,
        });
    }

    /// <summary>
    /// Перша партія, з вільного (не свого) залишку якої план бере більше, ніж
    /// її вільний залишок. Повертає партію та її вільний залишок.
    /// </summary>
    public (StockKey Key, decimal Free)? FirstOverdrawn()
    {
        // Batches are checked in the order they first appear in the plan, so the earliest
        // overdrawn one is returned.
        foreach (var key in plan.Select(StockKey.Of).Distinct())
        {
            // Negative net free counts as zero, so any excess over reservations on such a batch
            // counts as overdrawn.
            var free = Math.Max(0, this.free.GetValueOrDefault(key));
            if (TakenFromFree(key) > free)
                return (key, free);
        }

        return null;
    }

    private decimal FreeLeft(StockKey key)
        => Math.Max(0, free.GetValueOrDefault(key) - TakenFromFree(key));

    /// <summary>
    /// Each line draws on free stock only for the quantity above its own reservation. Line A, with
    /// 4 reserved and 7 planned, takes 3; line B, with no reserve and 5 planned, takes 5; the total
    /// is 8.
    /// </summary>
    private decimal TakenFromFree(StockKey key)
        => plan.Where(p => StockKey.Of(p) == key)
            .GroupBy(LineKey.Of)
            .Sum(g => Math.Max(0, g.Sum(p => p.Quantity) - ReservedFor(g.Key, key)));

    private static WoMaterialIssuePlanLineDto Copy(WoMaterialIssuePlanLineDto line) => new()
    {
        WorkOrderId = line.WorkOrderId,
        WorkOrderPositionId = line.WorkOrderPositionId,
        BomLineId = line.BomLineId,
        ItemCode = line.ItemCode,
        WarehouseCode = line.WarehouseCode,
        BinCode = line.BinCode,
        Rfid = line.Rfid,
        SysNumber = line.SysNumber,
        DistNumber = line.DistNumber,
        Version = line.Version,
        Quantity = line.Quantity,
    };

    /// <summary>
    /// Identifies an order line by work order, position and BOM line, and value equality lets it
    /// serve as a dictionary key.
    /// </summary>
    internal sealed record LineKey(int WorkOrderId, int WorkOrderPositionId, int BomLineId)
    {
        public static LineKey Of(WoMaterialIssuePlanLineDto line)
            => new(line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId);

        public static LineKey Of(WoMaterialIssueLineKeyDto line)
            => new(line.WorkOrderId, line.WorkOrderPositionId, line.BomLineId);
    }

    internal sealed record StockKey(string ItemCode, string WarehouseCode, int SysNumber, string BinCode, string Rfid)
    {
        public static StockKey Of(WoMaterialIssueStockSourceDto row)
            => Create(row.ItemCode, row.WarehouseCode, row.SysNumber, row.BinCode, row.Rfid);

        public static StockKey Of(WoMaterialIssuePlanLineDto line)
            => Create(line.ItemCode, line.WarehouseCode, line.SysNumber, line.BinCode, line.Rfid);

        /// <summary>
        /// Nulls become empty strings and whitespace is trimmed, so " WH1 " from stock and "WH1"
        /// from a plan line give equal keys. DistNumber is not part of the key.
        /// </summary>
        public static StockKey Create(string? itemCode, string? warehouseCode, int sysNumber, string? binCode, string? rfid)
            => new((itemCode ?? "").Trim(), (warehouseCode ?? "").Trim(), sysNumber, (binCode ?? "").Trim(), (rfid ?? "").Trim());
    }

    /// <summary>Резерв рядка замовлення на партії.</summary>
    internal sealed record LineReservation(LineKey Line, StockKey Stock, decimal Quantity);
}
