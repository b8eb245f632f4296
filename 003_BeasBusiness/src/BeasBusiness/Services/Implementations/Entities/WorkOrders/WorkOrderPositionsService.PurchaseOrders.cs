/*
 * Builds a read-only query that lists the purchase order lines linked to one work order position,
 * joined to their order headers and shaped into PurchaseLineRow records sorted by document and
 * line.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.PurchaseOrder;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Returns a composable IQueryable, so nothing is executed until the caller enumerates it;
        /// docEntry is matched against WoId and lineNumber against WoPosId.
        /// </summary>
        internal IQueryable<PurchaseLineRow> BuildPositionPurchaseOrdersQuery(int docEntry, int lineNumber)
        {
            // Lines need an operation id, service-type orders are kept only for negative produce
            // quantities, and cancelled orders are excluded unless Canceled is null; three row
            // fields are left null.
            return from line in beasContext.PurchaseOrderLines.AsNoTracking()
                   join order in beasContext.PurchaseOrders.AsNoTracking() on line.DocEntry equals order.DocEntry
                   where line.WoId == docEntry
                      && line.WoPosId == lineNumber
                      && line.WoOperationId != null
                      && (line.WoProduceQuantity < 0 || order.DocType != ServiceDocumentType)
                      && (order.Canceled == null || order.Canceled != CanceledFlag)
                   orderby order.DocEntry, line.LineNum
                   select new PurchaseLineRow(
                       PurchaseOrderKind,
                       line.WoOperationId.Value,
                       !(line.WoProduceQuantity < 0),
                       order.DocEntry,
                       order.DocNum,
                       line.LineNum,
                       line.VisOrder,
                       order.CardCode,
                       order.CardName,
                       order.DocDate,
                       line.Quantity,
                       line.LineStatus,
                       null,
                       null,
                       null,
                       line.UnitsPerQuantity);
        }
    }
}
