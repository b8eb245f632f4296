/*
 * Projects a WorkOrderBomLineDB row into a WorkOrderBomLineDto by copying each listed field under
 * the same name, with warehouse and bin codes last. Because the mapping is an expression tree
 * rather than a delegate, a LINQ provider can translate it into a query projection, while
 * in-memory use needs Compile() first.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderBomLine;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderBomLine
{
    /// <summary>
    /// Holds no mutable state, only one shared read-only expression. A DTO property not assigned in
    /// the initializer keeps its default value.
    /// </summary>
    internal static class WorkOrderBomLineMapper
    {
        /// <summary>
        /// Hedef yönlü mapper  (WorkOrderBomLineDB → WorkOrderBomLineDto).
        /// </summary>
        public static readonly Expression<Func<WorkOrderBomLineDB, WorkOrderBomLineDto>> FromDbToDto = db => new WorkOrderBomLineDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            BomLineId = db.BomLineId,
            ItemCode = db.ItemCode,
            PositionText = db.PositionText,
            SortId = db.SortId,
            OperationId = db.OperationId,
            Closed = db.Closed,
            StockQuantity = db.StockQuantity,
            ConsumptionQuantity = db.ConsumptionQuantity,
            QuantityPer = db.QuantityPer,
            WasteQuantity = db.WasteQuantity,
            UnitConversionFactor = db.UnitConversionFactor,
            Scrap = db.Scrap,
            BookedQuantity = db.BookedQuantity,

            //Infos
            WarehouseCode = db.WarehouseCode,
            BinCode = db.BinCode
        };
    }
}
