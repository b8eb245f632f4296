/*
 * Builds EF Core queries that list the stock of one item, by warehouse, batch or serial number,
 * together with the quantity already held by stock reservations. Both public methods pick a
 * warehouse set and union three row sources (plain, batch and serial stock), each shaped into the
 * private StockRow. They then attach a reservation total matched on item, warehouse, system
 * number, RFID and bin. GetForIssue applies the production-based warehouse rules, while Get
 * restricts warehouses to the position's branch and also reports what one BOM line holds. Each
 * method returns an unexecuted IQueryable, so the database is hit only when the caller enumerates
 * it.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WoMaterialIssue;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.WoReservationStocks;

public partial class WoReservationStocksService(BeasDbContext beasContext) : IWoReservationStocksRepository
{
    /// <summary>
    /// Several constants share a letter (for example RemoveLockedFlag and WarehouseClosedFlag), so
    /// what a comparison tests depends on the column it is applied to, not on the letter alone.
    /// </summary>
    private const string WorkOrderBaseType = "wo";
    private const string ReservationTypeStock = "S";
    private const string BatchLockLevel = "B";
    private const string LuidLockLevel = "L";
    private const string DetailLockLevel = "D";
    private const string StagingWarehouseFlag = "B";
    private const string ReleasedBatchStatus = "0";
    private const string NoBinType = "0";
    private const string YesFlag = "Y";
    private const string NoFlag = "N";
    private const string ExternalWarehouseFlag = "E";
    private const string RemoveLockedFlag = "J";
    private const string WarehouseLockedFlag = "Y";
    private const string WarehouseClosedFlag = "J";
    /// <summary>
    /// A serial row counts as exactly this quantity at all three stock levels once its warehouse
    /// quantity is positive, whatever that quantity is.
    /// </summary>
    private static readonly decimal SerialRowQuantity = 1m;
    private static readonly string[] AllLockLevels = [BatchLockLevel, LuidLockLevel, DetailLockLevel];
    private static readonly string[] LuidAndDetailLockLevels = [LuidLockLevel, DetailLockLevel];

    /// <summary>
    /// Stock and Reserved are returned side by side and Reserved is not subtracted, so the caller
    /// sees gross stock and the reservation total separately.
    /// </summary>
    public IQueryable<WoMaterialIssueStockSourceDto> GetForIssue(string itemCode, string version)
    {
        // Issue uses the production-based warehouse filter, not the branch filter that Get uses.
        var eligibleWarehouses = IssueWarehouses();

        // The three sources share the StockRow shape so they concatenate into one query. Only the
        // plain source checks the item's batch and serial flags; the batch and serial sources
        // contribute rows whenever matching batch or serial records exist.
        var stockRows = PlainStockRows(itemCode, version, eligibleWarehouses)
            .Concat(BatchStockRows(itemCode, eligibleWarehouses))
            .Concat(SerialStockRows(itemCode, eligibleWarehouses))
            .Where(row => row.CanIssueWo == 1);

        // Null reservation keys are read as 0 or "" so they can equal the row keys. Every row
        // carries an empty RFID and bin, so only reservations without RFID or bin match. Plain
        // rows carry SysNumber 0, so they match reservations whose system number is null or 0. The
        // cast to decimal? makes an empty match give null, which becomes 0.
        var rows = stockRows.Select(row => new
        {
            row,
            Reserved = beasContext.Reservations
                .Where(r =>
                    r.ReservationType == ReservationTypeStock
                    && r.ItemCode == row.ItemCode
                    && r.WarehouseCode == row.WarehouseCode
                    && (r.SysNumber ?? 0) == row.SysNumber
                    && (r.Rfid ?? "") == row.Rfid
                    && (r.BinCode ?? "") == row.BinCode)
                .Sum(r => (decimal?)r.Quantity) ?? 0m
        });

        // Rows with zero or negative stock are dropped. Every source fills BinCode with "" and
        // BinType with YesFlag or NoBinType, so the bin rule keeps only rows from warehouses whose
        // BinActivated is not YesFlag. BinLocked compares two fields that every source sets to "".
        return rows
            .Where(x => x.row.StockDetailLevel > 0m)
            .Where(x => x.row.BinType == NoBinType
                     || x.row.BinType == ""
                     || x.row.BinCode != "")
            .Select(x => new WoMaterialIssueStockSourceDto
            {
                ItemCode = x.row.ItemCode,
                WarehouseCode = x.row.WarehouseCode,
                BinCode = x.row.BinCode,
                Rfid = x.row.Rfid,
                SysNumber = x.row.SysNumber,
                BatchNumber = x.row.BatchNumber,
                DistNumber = x.row.DistNumber,
                Version = x.row.Version,

                WarehouseName = x.row.WarehouseName,
                ItemDescription = x.row.ItemDescription,
                DrawingNumber = x.row.DrawingNumber,
                UnitOfMeasure = x.row.UnitOfMeasure,

                Info1 = x.row.Info1,
                Info2 = x.row.Info2,
                Info3 = x.row.Info3,
                Location = x.row.Location,

                ProductionDate = x.row.ProductionDate,
                DeliveryDate = x.row.DeliveryDate,
                ShelfLifeDate = x.row.ShelfLifeDate,

                Stock = x.row.StockDetailLevel,
                Reserved = x.Reserved,

                BatchStatus = x.row.BatchStatus,
                BinLocked =
                    x.row.BinRemoveLocked == RemoveLockedFlag
                    || x.row.AreaRemoveLocked == RemoveLockedFlag
            });
    }

    /// <summary>
    /// Stock that can be reserved for one BOM line: the reservation-eligible warehouses of the
    /// position's branch, less what stock reservations already hold; Assigned is what this line holds.
    /// </summary>
    public IQueryable<WoReservationStockDto> Get(
        string itemCode,
        string version,
        int workOrderId,
        int positionId,
        int bomLineId,
        string warehouseCode)
    {
        var eligibleWarehouses = EligibleWarehouses(workOrderId, positionId, warehouseCode);
        // A null version becomes "", which switches the version filter below off.
        string itemVersion = version ?? "";

        // Plain rows copy their Version from the argument, so they always pass this filter. Batch
        // and serial rows must carry exactly the requested version. For example, with version "A"
        // a batch with Version "B" is dropped, and with version null every batch passes.
        var stockRows = PlainStockRows(itemCode, version, eligibleWarehouses)
            .Concat(BatchStockRows(itemCode, eligibleWarehouses))
            .Concat(SerialStockRows(itemCode, eligibleWarehouses))
            .Where(row => row.CanReservationWo == 1)
            .Where(row => itemVersion == "" || row.Version == itemVersion);

        // One matched reservation set per row feeds both sums. Reserved totals every matching
        // stock reservation, while Assigned counts only those whose base is this work order,
        // position and BOM line. Assigned is therefore always part of Reserved.
        var rows = stockRows.Select(row => new
        {
            row,
            Reservations = beasContext.Reservations
                .Where(r =>
                    r.ReservationType == ReservationTypeStock
                    && r.ItemCode == row.ItemCode
                    && r.WarehouseCode == row.WarehouseCode
                    && (r.SysNumber ?? 0) == row.SysNumber
                    && (r.Rfid ?? "") == row.Rfid
                    && (r.BinCode ?? "") == row.BinCode)
                .AsEnumerable()
        })
        .Select(x => new
        {
            x.row,
            Reserved = x.Reservations.Sum(r => (decimal?)r.Quantity) ?? 0m,
            Assigned = x.Reservations
                .Where(r => r.BaseType == WorkOrderBaseType
                    && r.BaseDocEntry == workOrderId
                    && r.BaseLineNum == positionId
                    && r.BaseLineNum2 == bomLineId)
                .Sum(r => (decimal?)r.Quantity) ?? 0m
        });

        // Each available figure is stock minus Reserved, floored at zero. Stock 10 with 4 reserved
        // gives 6, and stock 10 with 12 reserved gives 0. The same Reserved is subtracted at
        // batch, LUID and detail level and is reported as all three reserved levels. Because this
        // line's own reservations sit inside Reserved, they are also excluded from Available, and
        // Assigned reports them separately.
        return rows
            .Where(x => x.row.StockDetailLevel > 0m)
            .Select(x => new WoReservationStockDto
            {
                ItemCode = x.row.ItemCode,
                WarehouseCode = x.row.WarehouseCode,
                BinCode = x.row.BinCode,
                Rfid = x.row.Rfid,
                SysNumber = x.row.SysNumber,
                BatchNumber = x.row.BatchNumber,
                DistNumber = x.row.DistNumber,
                Version = x.row.Version,
                WarehouseName = x.row.WarehouseName,
                ItemDescription = x.row.ItemDescription,
                DrawingNumber = x.row.DrawingNumber,
                UnitOfMeasure = x.row.UnitOfMeasure,
                Info1 = x.row.Info1,
                Info2 = x.row.Info2,
                Info3 = x.row.Info3,
                Location = x.row.Location,
                ProductionDate = x.row.ProductionDate,
                DeliveryDate = x.row.DeliveryDate,
                ShelfLifeDate = x.row.ShelfLifeDate,
                Available = x.row.StockDetailLevel - x.Reserved > 0m ? x.row.StockDetailLevel - x.Reserved : 0m,
                AvailableBatchLevel = x.row.StockBatchLevel - x.Reserved > 0m ? x.row.StockBatchLevel - x.Reserved : 0m,
                AvailableLuidLevel = x.row.StockLuidLevel - x.Reserved > 0m ? x.row.StockLuidLevel - x.Reserved : 0m,
                AvailableDetailLevel = x.row.StockDetailLevel - x.Reserved > 0m ? x.row.StockDetailLevel - x.Reserved : 0m,
                Reserved = x.Reserved,
                ReservedBatchLevel = x.Reserved,
                ReservedLuidLevel = x.Reserved,
                ReservedDetailLevel = x.Reserved,
                Assigned = x.Assigned,
                BatchStatus = x.row.BatchStatus,
                BinLocked = x.row.BinRemoveLocked == RemoveLockedFlag || x.row.AreaRemoveLocked == RemoveLockedFlag
            });
    }

    /// <summary>
    /// Warehouse stock of an item managed neither by batch nor by serial number.
    /// </summary>
    private IQueryable<StockRow> PlainStockRows(string itemCode, string? version, IQueryable<Models.Warehouse.WarehouseDB> warehouses)
        => from iw in beasContext.ItemWarehouses.AsNoTracking()
           join w in warehouses on iw.WhsCode equals w.WhsCode
           join item in beasContext.Items.AsNoTracking() on iw.ItemCode equals item.ItemCode
           where iw.ItemCode == itemCode
               && (item.ManageBatchNumbers ?? NoFlag) != YesFlag
               && (item.ManageSerialNumbers ?? NoFlag) != YesFlag
           select new StockRow
           {
               // Plain stock has no batch, serial, bin or RFID, so those keys are fixed at "" or
               // 0. All three stock levels take OnHand, with null read as 0. Version comes from
               // the method argument, not from a column.
               ItemCode = iw.ItemCode, WarehouseCode = w.WhsCode, WarehouseName = w.WhsName,
               WarehouseLockFlag = w.BeasLocked ?? "", BinCode = "", Rfid = "", SysNumber = 0,
               BatchNumber = "", DistNumber = "", BatchStatus = ReleasedBatchStatus, Version = version ?? "",
               ItemDescription = item.ItemName, DrawingNumber = null, UnitOfMeasure = item.InventoryUoMCode,
               Info1 = null, Info2 = null, Info3 = null, Location = null,
               ProductionDate = null, DeliveryDate = null, ShelfLifeDate = null,
               StockBatchLevel = iw.OnHand ?? 0m, StockLuidLevel = iw.OnHand ?? 0m, StockDetailLevel = iw.OnHand ?? 0m,
               BinType = (w.BinActivated ?? NoFlag) == YesFlag ? YesFlag : NoBinType, BinRemoveLocked = "", AreaRemoveLocked = "",
               CanReservationWo = 1, CanIssueWo = 1
           };

    /// <summary>
    /// Warehouse stock of a batch-managed item, one row per batch.
    /// </summary>
    private IQueryable<StockRow> BatchStockRows(string itemCode, IQueryable<Models.Warehouse.WarehouseDB> warehouses)
        => from bw in beasContext.BatchNumberWarehouses.AsNoTracking()
           join w in warehouses on bw.WhsCode equals w.WhsCode
           join b in beasContext.BatchNumbers.AsNoTracking() on new { bw.ItemCode, SysNumber = (int?)bw.SysNumber } equals new { b.ItemCode, b.SysNumber }
           join item in beasContext.Items.AsNoTracking() on bw.ItemCode equals item.ItemCode
           where bw.ItemCode == itemCode
           select new StockRow
           {
               // There is one row per batch-warehouse record. The batch is joined on item and
               // system number, with bw.SysNumber cast to int? so it matches the nullable key. A
               // null status counts as ReleasedBatchStatus, and BatchNumber and DistNumber both
               // take DistNumber. No quantity filter applies here, so empty batches are removed
               // later by the StockDetailLevel check.
               ItemCode = item.ItemCode, WarehouseCode = w.WhsCode, WarehouseName = w.WhsName,
               WarehouseLockFlag = w.BeasLocked ?? "", BinCode = "", Rfid = "", SysNumber = bw.SysNumber,
               BatchNumber = b.DistNumber ?? "", DistNumber = b.DistNumber ?? "", BatchStatus = b.Status ?? ReleasedBatchStatus,
               Version = b.Version ?? "", ItemDescription = item.ItemName, DrawingNumber = null, UnitOfMeasure = item.InventoryUoMCode,
               Info1 = null, Info2 = null, Info3 = null, Location = b.Location,
               ProductionDate = b.MnfDate, DeliveryDate = b.InDate, ShelfLifeDate = b.ExpDate,
               StockBatchLevel = bw.Quantity ?? 0m, StockLuidLevel = bw.Quantity ?? 0m, StockDetailLevel = bw.Quantity ?? 0m,
               BinType = (w.BinActivated ?? NoFlag) == YesFlag ? YesFlag : NoBinType, BinRemoveLocked = "", AreaRemoveLocked = "",
               CanReservationWo = 1, CanIssueWo = 1
           };

    /// <summary>
    /// Warehouse stock of a serial-managed item, one row per serial number.
    /// </summary>
    private IQueryable<StockRow> SerialStockRows(string itemCode, IQueryable<Models.Warehouse.WarehouseDB> warehouses)
        => from sw in beasContext.SerialNumberWarehouses.AsNoTracking()
           join w in warehouses on sw.WhsCode equals w.WhsCode
           join sn in beasContext.SerialNumbers.AsNoTracking() on new { sw.ItemCode, SysNumber = (int?)sw.SysNumber } equals new { sn.ItemCode, sn.SysNumber }
           join item in beasContext.Items.AsNoTracking() on sw.ItemCode equals item.ItemCode
           where sw.ItemCode == itemCode && (sw.Quantity ?? 0m) > 0m
           select new StockRow
           {
               // Only serial-warehouse records with a positive quantity appear. BatchNumber stays
               // empty and the status is always ReleasedBatchStatus, while DistNumber and the
               // dates come from the serial record.
               ItemCode = item.ItemCode, WarehouseCode = w.WhsCode, WarehouseName = w.WhsName,
               WarehouseLockFlag = w.BeasLocked ?? "", BinCode = "", Rfid = "", SysNumber = sw.SysNumber,
               BatchNumber = "", DistNumber = sn.DistNumber ?? "", BatchStatus = ReleasedBatchStatus,
               Version = sn.Version ?? "", ItemDescription = item.ItemName, DrawingNumber = null, UnitOfMeasure = item.InventoryUoMCode,
               Info1 = null, Info2 = null, Info3 = null, Location = sn.Location,
               ProductionDate = sn.MnfDate, DeliveryDate = sn.InDate, ShelfLifeDate = sn.ExpDate,
               StockBatchLevel = SerialRowQuantity, StockLuidLevel = SerialRowQuantity, StockDetailLevel = SerialRowQuantity,
               BinType = (w.BinActivated ?? NoFlag) == YesFlag ? YesFlag : NoBinType, BinRemoveLocked = "", AreaRemoveLocked = "",
               CanReservationWo = 1, CanIssueWo = 1
           };

    /// <summary>
    /// A warehouse is excluded when BeasLocked equals WarehouseLockedFlag or WarehouseClosedFlag,
    /// or when Locked or DropShip equals WarehouseLockedFlag. It is then kept only if
    /// BeasProduction equals WarehouseLockedFlag, or if BeasProduction is null and BeasLocked is
    /// not ExternalWarehouseFlag. Any other non-null BeasProduction excludes it. The ?? defaults
    /// let null columns pass the inequality tests, since in SQL null compared with a value is not
    /// true.
    /// </summary>
    private IQueryable<Models.Warehouse.WarehouseDB> IssueWarehouses()
        => beasContext.Warehouses
                      .AsNoTracking()
                      .Where(w =>
                          (w.BeasLocked ?? "") != WarehouseLockedFlag
                          && (w.BeasLocked ?? "") != WarehouseClosedFlag
                          && (w.Locked ?? NoFlag) != WarehouseLockedFlag
                          && (w.DropShip ?? NoFlag) != WarehouseLockedFlag
                          && (w.BeasProduction == WarehouseLockedFlag
                              || (w.BeasProduction == null
                                  && (w.BeasLocked ?? "") != ExternalWarehouseFlag)));

    /// <summary>
    /// Selects warehouses from which stock may be reserved for a work order position, optionally
    /// narrowed to one warehouse code.
    /// </summary>
    private IQueryable<Models.Warehouse.WarehouseDB> EligibleWarehouses(
        int workOrderId,
        int positionId,
        string? warehouseCode)
    {
        // A null BeasReservation counts as eligible. BPLid, with null read as 0, must equal the
        // largest BranchId among positions matching workOrderId and positionId. When no position
        // matches, the subquery gives null and then 0, so only warehouses with a null or 0 BPLid
        // remain.
        var warehouses = beasContext.Warehouses
            .AsNoTracking()
            .Where(w =>
                (w.BeasLocked ?? "") != WarehouseLockedFlag
                && (w.BeasLocked ?? "") != WarehouseClosedFlag
                && (w.Locked ?? NoFlag) != WarehouseLockedFlag
                && (w.DropShip ?? NoFlag) != WarehouseLockedFlag
                && (w.BeasReservation ?? WarehouseLockedFlag) == WarehouseLockedFlag
                && (w.BPLid ?? 0)
                    == (beasContext.WorkOrdersPositions
                        .Where(p => p.DocEntry == workOrderId
                                 && p.LineNumber == positionId)
                        .Select(p => p.BranchId)
                        .Max()
                    ?? 0));

        // A null or empty code keeps every eligible warehouse. Otherwise the set narrows to that
        // one code, which yields no rows if that warehouse fails the filters above.
        if (!string.IsNullOrEmpty(warehouseCode))
        {
            warehouses = warehouses.Where(w => w.WhsCode == warehouseCode);
        }

        return warehouses;
    }

    /// <summary>
    /// This is the common projection target that lets the three stock sources be concatenated. The
    /// required members force each source to set every key and quantity.
    /// </summary>
    private sealed class StockRow
    {
        public required string ItemCode { get; set; }
        public required string WarehouseCode { get; set; }
        public string? WarehouseName { get; set; }
        public required string WarehouseLockFlag { get; set; }
        public required string BinCode { get; set; }
        public required string Rfid { get; set; }
        /// <summary>
        /// SysNumber is 0 for plain stock and the batch or serial system number otherwise. It is
        /// part of the reservation match key.
        /// </summary>
        public required int SysNumber { get; set; }
        public required string BatchNumber { get; set; }
        public required string DistNumber { get; set; }
        public required string BatchStatus { get; set; }
        public required string Version { get; set; }
        public string? ItemDescription { get; set; }
        public string? DrawingNumber { get; set; }
        public string? UnitOfMeasure { get; set; }
        public string? Info1 { get; set; }
        public string? Info2 { get; set; }
        public string? Info3 { get; set; }
        public string? Location { get; set; }
        public DateTime? ProductionDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public DateTime? ShelfLifeDate { get; set; }
        /// <summary>
        /// Each source in this class sets all three levels to the same quantity, so the
        /// level-specific available figures in Get come out equal.
        /// </summary>
        public required decimal StockBatchLevel { get; set; }
        public required decimal StockLuidLevel { get; set; }
        public required decimal StockDetailLevel { get; set; }
        /// <summary>
        /// BinType holds YesFlag when the warehouse has bins activated and NoBinType otherwise. A
        /// null BinActivated counts as NoFlag.
        /// </summary>
        public required string BinType { get; set; }
        public required string BinRemoveLocked { get; set; }
        public required string AreaRemoveLocked { get; set; }
        /// <summary>
        /// Integer filter flags tested against 1 by Get and GetForIssue. Every source here sets
        /// both to 1.
        /// </summary>
        public required int CanReservationWo { get; set; }
        public required int CanIssueWo { get; set; }
    }
}
