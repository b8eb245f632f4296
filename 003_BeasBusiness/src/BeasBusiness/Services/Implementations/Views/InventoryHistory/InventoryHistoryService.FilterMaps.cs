/*
 * Builds one static filter map per grid row type, linking a string key to a property selector and
 * a filter kind: text, number, date or custom. Each map is assembled once per class through
 * chained calls and shared by every service instance, because the fields are static readonly.
 * Renaming a key changes the name that filters must use for that column, so keys and selectors
 * should change together.
 */
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Others.Utils;
using static BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        /// <summary>
        /// Nine MRP detail columns: three text, five number and one date.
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
        /// The two custom keys pass the same BuildWorkOrderFilter builder with different selectors,
        /// WoId and WoPosId. Any change to that builder therefore alters filtering on both columns
        /// at once.
        /// </summary>
        private static readonly ExpressionFilterMap<ProductionOrderRow> ProductionOrdersMap =
            new ExpressionFilterMap<ProductionOrderRow>()
                .Text("status", x => x.Status)
                .Number("plannedQty", x => x.PlannedQty)
                .Number("producedQty", x => x.ProducedQty)
                .Date("dueDate", x => x.DueDate)
                .Custom("woId", BuildWorkOrderFilter, (ProductionOrderRow x) => x.WoId)
                .Custom("woPos", BuildWorkOrderFilter, (ProductionOrderRow x) => x.WoPosId);

        /// <summary>
        /// Holds the same four keys as the purchase map, except that customerName takes the place
        /// of vendorName. Keeping the two maps parallel keeps their grids filterable in the same
        /// way.
        /// </summary>
        private static readonly ExpressionFilterMap<SalesOrderRow> SalesOrdersMap =
            new ExpressionFilterMap<SalesOrderRow>()
                .Number("docNum", x => x.DocNum)
                .Text("customerName", x => x.CustomerName)
                .Number("openQuantity", x => x.OpenQuantity)
                .Date("shipDate", x => x.ShipDate);

        private static readonly ExpressionFilterMap<PurchaseOrderRow> PurchaseOrdersMap =
            new ExpressionFilterMap<PurchaseOrderRow>()
                .Number("docNum", x => x.DocNum)
                .Text("vendorName", x => x.VendorName)
                .Number("openQuantity", x => x.OpenQuantity)
                .Date("shipDate", x => x.ShipDate);

        /// <summary>
        /// Transfer requests carry two warehouse text columns, fromWarehouse and toWarehouse, which
        /// filter independently.
        /// </summary>
        private static readonly ExpressionFilterMap<TransferRequestRow> TransferRequestsMap =
            new ExpressionFilterMap<TransferRequestRow>()
                .Number("docNum", x => x.DocNum)
                .Date("docDate", x => x.DocDate)
                .Text("fromWarehouse", x => x.FromWarehouse)
                .Text("toWarehouse", x => x.ToWarehouse)
                .Number("quantity", x => x.Quantity);

        /// <summary>
        /// Keyed on the stock DTO type rather than a row type. It holds thirteen keys, two text and
        /// eleven number, with no date column.
        /// </summary>
        private static readonly ExpressionFilterMap<WarehouseStockDto> WarehouseStockGridMap =
            new ExpressionFilterMap<WarehouseStockDto>()
                .Text("warehouseCode", x => x.WarehouseCode)
                .Text("warehouseName", x => x.WarehouseName)
                .Number("onHand", x => x.OnHand)
                .Number("onOrder", x => x.OnOrder)
                .Number("committed", x => x.Committed)
                .Number("committedFromProduction", x => x.CommittedFromProduction)
                .Number("onOrderFromProduction", x => x.OnOrderFromProduction)
                .Number("reservations", x => x.Reservations)
                .Number("locked", x => x.Locked)
                .Number("available", x => x.Available)
                .Number("minStock", x => x.MinStock)
                .Number("maxStock", x => x.MaxStock)
                .Number("minOrder", x => x.MinOrder);
    }
}
