/*
 * Builds one static filter map per grid row type, each pairing a string key with a property
 * selector registered as text, number, date or custom. The maps are built once by chained
 * registration calls when the class initializes and are shared read-only by every instance.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using BeasLibraly.DAOs.NoE;
using BeasLibraly.Others.Business.Mrp;
using BeasLibraly.Others.Utils;
using BeasLibraly.Others.Utils.DtoQueryFilterLogic;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;

public partial class InventoryHistoryService : IInventoryHistoryRepository {

    #region Filter maps

    /// <summary>
    /// Keys are scoped per map, so one key can name different properties in different maps, as
    /// onHand does here and in the warehouse stock map.
    /// </summary>
    private static readonly ExpressionFilterMap<MrpDetailRow> MrpDetailsMap =
        new ExpressionFilterMap<MrpDetailRow>()
        .Text("art", x => x.Art)
        .Text("name", x => x.Name)
        .Text("info", x => x.Info)
        .Number("onHand", x => x.OnHand)
        .Number("inflow", x => x.Inflow)
        .Number("outflow", x => x.Outflow)
        .Number("balance", x => x.Balance)
        .Date("date", x => x.Date);

    /// <summary>
    /// Both work order keys use BuildWorkOrderFilter instead of a plain text or number rule and
    /// differ only in the property passed: woId reads WoId and woPos reads WoPosId.
    /// </summary>
    private static readonly ExpressionFilterMap<ProductionOrderRow> ProductionOrdersMap =
        new ExpressionFilterMap<ProductionOrderRow>()
        .Text("status", x => x.Status)
        .Number("plannedQty", x => x.PlannedQty)
        .Number("producedQty", x => x.ProducedQty)
        .Date("dueDate", x => x.DueDate)
        .Custom("woId",  BuildWorkOrderFilter, x => x.WoId)
        .Custom("woPos", BuildWorkOrderFilter, x => x.WoPosId);

    /// <summary>
    /// DocNum and OpenQuantity are cast to decimal? so that they register with the same nullable
    /// decimal type as the other numeric keys.
    /// </summary>
    private static readonly ExpressionFilterMap<SalesOrderRow> SalesOrdersMap =
        new ExpressionFilterMap<SalesOrderRow>()
        .Number("docNum", x => (decimal?)x.DocNum)
        .Text("customerName", x => x.CustomerName)
        .Number("openQuantity", x => (decimal?)x.OpenQuantity)
        .Date("shipDate", x => x.ShipDate);

    /// <summary>
    /// Mirrors the sales order map, with vendorName in place of customerName.
    /// </summary>
    private static readonly ExpressionFilterMap<PurchaseOrderRow> PurchaseOrdersMap =
        new ExpressionFilterMap<PurchaseOrderRow>()
        .Number("docNum", x => (decimal?)x.DocNum)
        .Text("vendorName", x => x.VendorName)
        .Number("openQuantity", x => (decimal?)x.OpenQuantity)
        .Date("shipDate", x => x.ShipDate);

    /// <summary>
    /// Quantity is passed without a cast, unlike DocNum, so its type already fits the Number
    /// registration.
    /// </summary>
    private static readonly ExpressionFilterMap<TransferRequestRow> TransferRequestsMap =
        new ExpressionFilterMap<TransferRequestRow>()
        .Number("docNum", x => (decimal?)x.DocNum)
        .Date("docDate", x => x.DocDate)
        .Text("fromWarehouse", x => x.FromWarehouse)
        .Text("toWarehouse", x => x.ToWarehouse)
        .Number("quantity", x => x.Quantity);

    /// <summary>
    /// Thirteen keys cover text, quantity and stock-limit columns, and each numeric one is cast to
    /// decimal?.
    /// </summary>
    private static readonly ExpressionFilterMap<WarehouseStockDto> WarehouseStockGridMap =
        new ExpressionFilterMap<WarehouseStockDto>()
        // Warehouse Text
        .Text("warehouseCode", x => x.WarehouseCode)
        .Text("warehouseName", x => x.WarehouseName)

        // Warehouse Numeric
        .Number("onHand", x => (decimal?)x.OnHand)
        .Number("onOrder", x => (decimal?)x.OnOrder)
        .Number("committed", x => (decimal?)x.Committed)
        .Number("committedFromProduction", x => (decimal?)x.CommittedFromProduction)
        .Number("onOrderFromProduction", x => (decimal?)x.OnOrderFromProduction)
        .Number("reservations", x => (decimal?)x.Reservations)
        .Number("locked", x => (decimal?)x.Locked)
        .Number("available", x => (decimal?)x.Available)

        // Warehouse Stock
        .Number("minStock", x => (decimal?)x.MinStock)
        .Number("maxStock", x => (decimal?)x.MaxStock)
        .Number("minOrder", x => (decimal?)x.MinOrder);

    #endregion

}
