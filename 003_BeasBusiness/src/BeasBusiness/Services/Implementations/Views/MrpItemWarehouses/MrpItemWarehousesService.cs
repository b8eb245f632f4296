using BeasBusiness.Data;
using BeasBusiness.Models.Views.MrpItemWarehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpItemWarehouses;

public partial class MrpItemWarehousesService(BeasDbContext beasContext) : IMrpItemWarehousesRepository
{
    private const string NoWarehouses = "N";
    private const string YesFlag = "Y";
    private const string GermanYesFlag = "J";
    private const string ListSeparator = ",";

    /// <summary>
    /// Both views share the same row builder and differ only in which warehouses are supplied to
    /// it.
    /// </summary>
    public IQueryable<MrpItemWarehouseDto> Get()
    {
        return WarehouseRows(PlannedWarehouses());
    }

    public IQueryable<MrpItemWarehouseDto> GetReplenishment()
    {
        return WarehouseRows(ReplenishmentWarehouses());
    }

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
                    .Sum(m => m.StockQuantity >= 0 ? (decimal?)0 : m.TotalQuantityWarehouseUnit - (m.BookedQuantity ?? 0)),
                Issue = byWarehouse
                    .Sum(m => m.StockQuantity < 0 ? (decimal?)0 : m.TotalQuantityWarehouseUnit - (m.BookedQuantity ?? 0))
            });
    }

    /// <summary>
    /// Links a scenario to one warehouse code; the code is required and so never null.
    /// </summary>
    internal sealed class ScenarioWarehouse
    {
        public int ScenarioId { get; init; }
        public required string WhsCode { get; init; }
    }

    internal sealed class WarehouseSum
    {
        public string? ItemCode { get; init; }
        public string? WhsCode { get; init; }
        public decimal? Quantity { get; init; }
    }

    internal sealed class MaterialSum
    {
        public string? ItemCode { get; init; }
        public string? WhsCode { get; init; }
        public decimal? ByProduct { get; init; }
        public decimal? Issue { get; init; }
    }
}
