/*
 * Builds EF Core queries that report, per item and warehouse, stock figures together with open
 * work order quantities for the staging MRP scenario. Get and GetReplenishment differ only in the
 * warehouse set they pass to WarehouseRows: the scenario's planned warehouses or its replenishment
 * warehouses. WarehouseRows joins item-warehouse, warehouse and item rows, then left-joins two
 * per-item-and-warehouse sums over open work order positions and materials. Every query is built
 * with AsNoTracking and returned as IQueryable, so nothing runs until the caller enumerates it.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Views.MrpItemWarehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpItemWarehouses;

public partial class MrpItemWarehousesService(BeasDbContext beasContext) : IMrpItemWarehousesRepository
{
    /// <summary>
    /// Value of WarehousesActive that switches the scenario's warehouse filter off, so
    /// PlannedWarehouses returns every warehouse.
    /// </summary>
    private const string NoWarehouses = "N";
    private const string YesFlag = "Y";
    /// <summary>
    /// The Beas flag columns count "J" as yes as well as "Y", while the SAP Locked column is
    /// compared with "Y" only.
    /// </summary>
    private const string GermanYesFlag = "J";
    /// <summary>
    /// Wrapped around both the list and the code so that Contains matches whole codes only.
    /// </summary>
    private const string ListSeparator = ",";

    public IQueryable<MrpItemWarehouseDto> Get()
    {
        return WarehouseRows(PlannedWarehouses());
    }

    public IQueryable<MrpItemWarehouseDto> GetReplenishment()
    {
        return WarehouseRows(ReplenishmentWarehouses());
    }

    /// <summary>
    /// The staging scenario (id 0) that the MRP item-warehouse load fills.
    /// </summary>
    private const int StagingScenarioId = 0;

    /// <summary>
    /// The warehouses the staging scenario plans with: its warehouse list (WHSCODES, comma
    /// separated), or every warehouse when the scenario's warehouse filter is off or the list is
    /// empty.
    /// </summary>
    internal IQueryable<ScenarioWarehouse> PlannedWarehouses()
    {
        // Example: WarehouseCodes "01, 02" becomes ",01,02,", so warehouse "01" matches as ",01,"
        // while "0" (",0,") does not. A null WarehousesActive also counts as filter off. With no
        // scenario row of id 0 the result is empty.
        return beasContext.MrpScenarios.AsNoTracking()
            .Where(scenario => scenario.Id == StagingScenarioId)
            .SelectMany(scenario => beasContext.Warehouses.AsNoTracking()
                .Where(warehouse => scenario.WarehousesActive == null || scenario.WarehousesActive == NoWarehouses
                    || scenario.WarehouseCodes == null || scenario.WarehouseCodes.Trim() == ""
                    || (ListSeparator + scenario.WarehouseCodes.Replace(" ", "") + ListSeparator)
                        .Contains(ListSeparator + warehouse.WhsCode + ListSeparator))
                .Select(warehouse => new ScenarioWarehouse { ScenarioId = scenario.Id, WhsCode = warehouse.WhsCode }));
    }

    /// <summary>
    /// The staging scenario's replenishment warehouses (WHSCODESREPLENISHMENT, comma separated);
    /// none when the list is empty.
    /// </summary>
    internal IQueryable<ScenarioWarehouse> ReplenishmentWarehouses()
    {
        // Unlike PlannedWarehouses, a null list gives no rows rather than every warehouse. The
        // null test in the outer Where is what the ! relies on.
        return beasContext.MrpScenarios.AsNoTracking()
            .Where(scenario => scenario.Id == StagingScenarioId && scenario.ReplenishmentWarehouseCodes != null)
            .SelectMany(scenario => beasContext.Warehouses.AsNoTracking()
                .Where(warehouse => (ListSeparator + scenario.ReplenishmentWarehouseCodes!.Replace(" ", "") + ListSeparator)
                    .Contains(ListSeparator + warehouse.WhsCode + ListSeparator))
                .Select(warehouse => new ScenarioWarehouse { ScenarioId = scenario.Id, WhsCode = warehouse.WhsCode }));
    }

    /// <summary>
    /// One row per item stocked (OITW) in one of the given warehouses, with the warehouse's SAP
    /// and Beas attributes and the open work order receipts and issues of that item there. By-product
    /// material lines (negative stock quantity) count as receipts.
    /// </summary>
    internal IQueryable<MrpItemWarehouseDto> WarehouseRows(IQueryable<ScenarioWarehouse> warehouses)
    {
        // These are unexecuted queries that get composed into the larger query below.
        var receipts = PositionReceipts();
        var materials = MaterialSums();
        // The joins drop stock rows whose warehouse or item row is missing. The
        // from…DefaultIfEmpty pairs act as left joins, so items with no open work orders still
        // appear, and their sums read as null and are coalesced to 0. Each sum is grouped by item
        // and warehouse, so at most one row of each matches and stock rows are not duplicated.
        return from scenarioWarehouse in warehouses
               join itemWarehouse in beasContext.ItemWarehouses.AsNoTracking() on scenarioWarehouse.WhsCode equals itemWarehouse.WhsCode
               join warehouse in beasContext.Warehouses.AsNoTracking() on itemWarehouse.WhsCode equals warehouse.WhsCode
               join item in beasContext.Items.AsNoTracking() on itemWarehouse.ItemCode equals item.ItemCode
               from receipt in receipts.Where(r => r.ItemCode == itemWarehouse.ItemCode && r.WhsCode == itemWarehouse.WhsCode).DefaultIfEmpty()
               from material in materials.Where(m => m.ItemCode == itemWarehouse.ItemCode && m.WhsCode == itemWarehouse.WhsCode).DefaultIfEmpty()
               select new MrpItemWarehouseDto
               {
                   ScenarioId = scenarioWarehouse.ScenarioId,
                   ItemCode = itemWarehouse.ItemCode,
                   WhsCode = itemWarehouse.WhsCode,
                   WhsName = warehouse.WhsName,
                   OnHand = itemWarehouse.OnHand,
                   MinStock = itemWarehouse.MinStock,
                   MaxStock = itemWarehouse.MaxStock,
                   Uom = item.InventoryUoMCode,
                   IsCommitted = itemWarehouse.IsCommitted,
                   OnOrder = itemWarehouse.OnOrder,
                   WoReceipt = (receipt.Quantity ?? 0) - (material.ByProduct ?? 0),
                   WoIssue = material.Issue ?? 0,
                   MinOrder = itemWarehouse.MinOrder,
                   InventoryLocked = itemWarehouse.Locked == YesFlag,
                   WarehouseLocked = warehouse.Locked == YesFlag || warehouse.BeasLocked == YesFlag || warehouse.BeasLocked == GermanYesFlag,
                   ForReservation = warehouse.BeasReservation == YesFlag || warehouse.BeasReservation == GermanYesFlag,
                   ForProduction = warehouse.BeasProduction == YesFlag || warehouse.BeasProduction == GermanYesFlag,
                   Icon = warehouse.BeasBitmap,
                   Color = warehouse.BeasColor
               };
    }

    /// <summary>
    /// Remaining quantity of each open position is planned minus made minus manually finished, with
    /// nulls as 0. For example, 10 planned and 4 made with no manual quantity gives 6. Nothing
    /// clamps the result, so overproduction yields a negative value.
    /// </summary>
    internal IQueryable<WarehouseSum> PositionReceipts()
    {
        return beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(position => position.Closed == false)
            .GroupBy(position => new { position.ItemCode, position.WarehouseCode })
            .Select(byWarehouse => new WarehouseSum
            {
                ItemCode = byWarehouse.Key.ItemCode,
                WhsCode = byWarehouse.Key.WarehouseCode,
                Quantity = byWarehouse.Sum(position => position.QuantityPlanned - (position.QuantityMade ?? 0) - (position.ManualFinishedQty ?? 0))
            });
    }

    /// <summary>
    /// Each open material line adds its total less its booked quantity to exactly one sum:
    /// ByProduct when StockQuantity is negative, otherwise Issue, so a StockQuantity of zero counts
    /// as an issue.
    /// </summary>
    internal IQueryable<MaterialSum> MaterialSums()
    {
        return beasContext.WorkOrderMaterials
            .AsNoTracking()
            .Where(material => material.Closed == false)
            .GroupBy(material => new { material.ItemCode, material.WarehouseCode })
            .Select(byWarehouse => new MaterialSum
            {
                ItemCode = byWarehouse.Key.ItemCode,
                WhsCode = byWarehouse.Key.WarehouseCode,
                ByProduct = byWarehouse
                    .Sum(m => m.StockQuantity >= 0 ? 0 : m.TotalQuantityWarehouseUnit - (m.BookedQuantity ?? 0)),
                Issue = byWarehouse
                    .Sum(m => m.StockQuantity < 0 ? 0 : m.TotalQuantityWarehouseUnit - (m.BookedQuantity ?? 0))
            });
    }

    /// <summary>
    /// Pairs a scenario id with a warehouse code, so either warehouse query can feed WarehouseRows.
    /// </summary>
    internal sealed class ScenarioWarehouse
    {
        public int ScenarioId { get; init; }
        public required string WhsCode { get; init; }
    }

    /// <summary>
    /// Members are nullable because after the left join in WarehouseRows an unmatched row reads as
    /// null, which WarehouseRows coalesces to 0.
    /// </summary>
    internal sealed class WarehouseSum
    {
        public string? ItemCode { get; init; }
        public string? WhsCode { get; init; }
        public decimal? Quantity { get; init; }
    }

    /// <summary>
    /// Nullable for the same left-join reason as WarehouseSum. ByProduct and Issue are the two
    /// halves of the split made in MaterialSums.
    /// </summary>
    internal sealed class MaterialSum
    {
        public string? ItemCode { get; init; }
        public string? WhsCode { get; init; }
        public decimal? ByProduct { get; init; }
        public decimal? Issue { get; init; }
    }
}
