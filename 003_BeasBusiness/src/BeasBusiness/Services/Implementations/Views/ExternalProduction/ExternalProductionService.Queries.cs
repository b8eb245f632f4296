/*
 * Builds the queries of the external production view. BuildQuery yields one row per open
 * subcontracted operation of an open work-order position, with position and header fields joined
 * in. The static helpers read per work-order ids, such as those of the rows BuildQuery returned.
 * Ordered and returned lines share one filter: a document not cancelled, a line linked to a work
 * order and a WoProduceQuantity below 0, with null read as 0. They give one row per line, null
 * position, operation and quantity read as 0, and sum nothing. AssignedMaterialOperations returns
 * each distinct work order, position and operation key once, with Quantity left unset.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ExternalProduction;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.ExternalProduction;

// The queries of the external production view: the open external operations (subcontracted
// routing steps of open work-order positions), what was ordered and returned per operation, and
// which operations have material assigned.
public partial class ExternalProductionService
{
    /// <summary>The subcontract flag of an external operation (German and English yes).</summary>
    private static readonly string[] ExternalOperationFlags = ["J", "Y"];

    /// <summary>
    /// Open external operations of open positions, narrowed by the request's work order,
    /// position, operation and supplier.
    /// </summary>
    private IQueryable<OperationRow> BuildQuery(ExternalProductionRequest request)
    {
        // A null id list becomes empty, and an empty list switches that filter off, so an empty
        // WorkOrderIds returns every open operation rather than none.
        var workOrderIds = request.WorkOrderIds ?? [];
        // A blank or whitespace supplier means no supplier filter; otherwise the code is trimmed
        // first, so " V100 " is compared as "V100".
        var supplier = string.IsNullOrWhiteSpace(request.SupplierCode) ? null : request.SupplierCode.Trim();
        // The operation joins its position on DocEntry and LineNumber and the header on DocEntry,
        // and both operation and position must be open. The optional filters combine with AND, so
        // WorkOrderId 5 together with WorkOrderIds [6, 7] gives no rows. Within a position, rows
        // come in SortId order with PosId breaking ties.
        return from operation in context.WorkOrderRoutings.AsNoTracking()
               join position in context.WorkOrdersPositions.AsNoTracking()
                   on new { operation.DocEntry, operation.LineNumber } equals new { position.DocEntry, position.LineNumber }
               join header in context.WorkOrders.AsNoTracking() on position.DocEntry equals header.DocEntry
               where !operation.Closed && !position.Closed && ExternalOperationFlags.Contains(operation.SubcontractFlag!)
                     && (request.WorkOrderId == null || operation.DocEntry == request.WorkOrderId)
                     && (workOrderIds.Count == 0 || workOrderIds.Contains(operation.DocEntry))
                     && (request.WorkOrderPositionId == null || operation.LineNumber == request.WorkOrderPositionId)
                     && (request.OperationId == null || operation.PosId == request.OperationId)
                     && (supplier == null || operation.VendorCode == supplier)
               orderby operation.DocEntry, operation.LineNumber, operation.SortId, operation.PosId
               select new OperationRow
               {
                   // PositionQuantity turns a null planned quantity into 0; every other member is
                   // copied as stored, nulls included.
                   WorkOrderId = operation.DocEntry,
                   WorkOrderPositionId = operation.LineNumber,
                   OperationId = operation.PosId,
                   SortId = operation.SortId,
                   Flags = operation.Flags,
                   SalesOrder = header.SalesOrder,
                   ProducedItemCode = position.ItemCode,
                   ProducedItemDescription = position.ItemName,
                   ProjectCode = header.Project,
                   BranchId = header.BPLId,
                   ResourceId = operation.ResourceId,
                   OperationType = operation.OperationType,
                   OperationText = operation.Description,
                   QualityControlId = operation.QualityControlId,
                   SupplierCode = operation.VendorCode,
                   PurchaseItemCode = operation.SubcontractItemCode,
                   ConfirmFactor = operation.ConfirmFactor,
                   ConfirmUnit = operation.ConfirmInUnits,
                   Price = operation.SubcontractPrice,
                   PricePer = operation.SubcontractPricePer,
                   Currency = operation.SubcontractCurrency,
                   MinimumPrice = operation.SubcontractMinPrice,
                   ShippingPrice = operation.SubcontractTransportPrice,
                   ShippingPricePer = operation.SubcontractTransportPriceType,
                   DeliveryDate = operation.EndDate,
                   OperationWarehouse = operation.PurchaseOrderWarehouse,
                   PositionWarehouse = position.WarehouseCode,
                   PositionQuantity = position.QuantityPlanned ?? 0m
               };
    }

    /// <summary>
    /// Purchase order lines raised for an operation (a negative produce quantity marks them),
    /// of documents not cancelled.
    /// </summary>
    private static IQueryable<OperationQuantity> OrderedByOperation(BeasDbContext context, int[] workOrderIds)
        => context.PurchaseOrderLines.AsNoTracking()
            .Join(context.PurchaseOrders.AsNoTracking(), line => line.DocEntry, document => document.DocEntry,
                (line, document) => new { line, document })
            .Where(x => x.document.Canceled != "Y"
                && x.line.WoId != null && workOrderIds.Contains(x.line.WoId.Value)
                && (x.line.WoProduceQuantity ?? 0m) < 0m)
            .Select(x => new OperationQuantity
            {
                WorkOrderId = x.line.WoId!.Value,
                PositionId = x.line.WoPosId ?? 0,
                OperationId = x.line.WoOperationId ?? 0,
                Quantity = x.line.Quantity ?? 0m
            });

    /// <summary>Returns to the supplier of such lines; they reduce the ordered quantity.</summary>
    private static IQueryable<OperationQuantity> ReturnedByOperation(BeasDbContext context, int[] workOrderIds)
        => context.PurchaseReturnLines.AsNoTracking()
            .Join(context.PurchaseReturns.AsNoTracking(), line => line.DocEntry, document => document.DocEntry,
                (line, document) => new { line, document })
            .Where(x => x.document.Canceled != "Y"
                && x.line.WoId != null && workOrderIds.Contains(x.line.WoId.Value)
                && (x.line.WoProduceQuantity ?? 0m) < 0m)
            .Select(x => new OperationQuantity
            {
                WorkOrderId = x.line.WoId!.Value,
                PositionId = x.line.WoPosId ?? 0,
                OperationId = x.line.WoOperationId ?? 0,
                Quantity = x.line.Quantity ?? 0m
            });

    /// <summary>
    /// The operations material is assigned to on the work orders; a null operation reads as 0.
    /// </summary>
    private static IQueryable<OperationQuantity> AssignedMaterialOperations(BeasDbContext context, int[] workOrderIds)
        => context.WorkOrderMaterials.AsNoTracking()
            .Where(m => workOrderIds.Contains(m.DocEntry))
            .Select(m => new OperationQuantity
            {
                WorkOrderId = m.DocEntry,
                PositionId = m.LineNumber,
                OperationId = m.OperationId ?? 0
            })
            .Distinct();
}
