/*
 * Builds the demand records for a work-order position, where each demand is a reservation that
 * links the position to a work order, sales order or invoice. The internal Build*Query methods
 * return untracked queries over reservations and sales-order lines. ToDemand takes lists that are
 * already loaded and matches them in memory for one link. It passes matching stock reservations to
 * DemandStock and matching delivery lines to DemandDeliveries, which splits a delivery by batch or
 * serial number through DemandDelivery.
 */
using Microsoft.EntityFrameworkCore;

using BeasBusiness.Data;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private static WorkOrderPositionDemandDto ToDemand(
        ReservationDB link,
        List<DemandDocumentRow> salesOrderLines,
        List<DemandDocumentRow> invoiceLines,
        List<ReservationDB> stock,
        List<DemandDeliveryRow> deliveries,
        List<DocumentBatchRow> deliveryBatches,
        Dictionary<string, string> unitByItem)
    {
        // A null base type becomes empty and null numbers become 0, so the equality matches below
        // compare plain values.
        var baseType = link.BaseType?.Trim() ?? string.Empty;
        var baseEntry = link.BaseDocEntry ?? 0;
        var documentLine = link.BaseLineNum2 ?? 0;
        // The first line number counts only for work-order and invoice bases. Any other base
        // matches stock reservations only where BaseLineNum is null or 0.
        var lineNum = baseType is ReservationWorkOrderBaseType or ReserveInvoiceBaseType ? link.BaseLineNum ?? 0 : 0;
        // Invoice links look up invoice lines and every other base type looks up sales-order
        // lines. The lookup matches on BaseLineNum2, not on lineNum. A missing row leaves the
        // document fields null.
        var row = (baseType == ReserveInvoiceBaseType ? invoiceLines : salesOrderLines)
            .FirstOrDefault(d => d.DocEntry == baseEntry && d.LineNum == documentLine);
        var isWorkOrder = baseType == ReservationWorkOrderBaseType;

        return new WorkOrderPositionDemandDto
        {
            BaseType = baseType,
            DocEntry = baseEntry,
            DocNum = isWorkOrder ? baseEntry : row?.DocNum,
            VisOrder = isWorkOrder ? link.BaseLineNum : row?.VisOrder is { } visOrder ? visOrder + 1 : null,
            CardCode = row?.CardCode,
            CardName = row?.CardName,
            ReservedQuantity = link.Quantity ?? link.SetQuantity,
            OpenQuantity = row?.OpenQuantity,
            UnitOfMeasure = link.ItemCode is not null && unitByItem.TryGetValue(link.ItemCode, out var unit) ? unit : null,
            ShipDate = row?.ShipDate,
            Closed = link.ReservationType != PlannedReservationType,
            StockReservations = stock.Where(s => s.BaseType?.Trim() == baseType && s.BaseDocEntry == baseEntry && (s.BaseLineNum ?? 0) == lineNum && (s.BaseLineNum2 ?? 0) == documentLine).Select(DemandStock).ToList(),
            Deliveries = int.TryParse(baseType, out var objectType) ? deliveries.Where(d => d.BaseType == objectType && d.BaseEntry == baseEntry && d.BaseLine == documentLine).SelectMany(d => DemandDeliveries(d, deliveryBatches)).ToList() : []
        };
    }

    private static WorkOrderPositionDemandStockDto DemandStock(ReservationDB reservation)
    {
        var serial = reservation.DistNumber?.Trim();
        var batch = reservation.BatchNum?.Trim();
        // A distribution number counts as a serial only when it differs from the batch number.
        // "S1" with no batch gives serial S1, while "B1" with batch "B1" gives batch B1.
        var isSerial = !string.IsNullOrEmpty(serial) && serial != batch;
        return new WorkOrderPositionDemandStockDto
        {
            WarehouseCode = reservation.WarehouseCode?.Trim(),
            BinCode = string.IsNullOrWhiteSpace(reservation.BinCode) ? null : reservation.BinCode.Trim(),
            BatchNumber = isSerial || string.IsNullOrEmpty(batch) ? null : batch,
            SerialNumber = isSerial ? serial : null,
            Quantity = reservation.Quantity
        };
    }

    private static IEnumerable<WorkOrderPositionDemandDeliveryDto> DemandDeliveries(DemandDeliveryRow delivery, List<DocumentBatchRow> batches)
    {
        // Batch rows without a distribution number are ignored.
        var rows = batches.Where(b => b.DocEntry == delivery.DocEntry && b.LineNum == delivery.LineNum && b.DistNumber is not null).ToList();
        if (rows.Count is 0)
        {
            // If no batch or serial rows exist, the whole delivery line becomes one entry with its
            // own quantity.
            return [DemandDelivery(delivery, null, false, delivery.Quantity)];
        }

        return rows.GroupBy(b => new { Number = b.DistNumber!, b.IsSerial })
            .Select(group => DemandDelivery(delivery, group.Key.Number, group.Key.IsSerial, Math.Abs(group.Sum(b => b.Quantity ?? 0))));
    }

    private static WorkOrderPositionDemandDeliveryDto DemandDelivery(DemandDeliveryRow delivery, string? distNumber, bool isSerial, decimal quantity) => new()
    {
        DocEntry = delivery.DocEntry,
        DocNum = delivery.DocNum,
        LineNum = delivery.LineNum,
        DocDate = delivery.DocDate,
        WarehouseCode = delivery.WarehouseCode?.Trim(),
        BatchNumber = isSerial ? null : distNumber,
        SerialNumber = isSerial ? distNumber : null,
        Quantity = quantity
    };

    internal IQueryable<ReservationDB> BuildDemandLinksQuery(int docEntry, int lineNumber)
    {
        // Returns only links to this position whose second link line is null or 0, and whose
        // reservation type is assigned or planned.
        return beasContext.Reservations.AsNoTracking()
            .Where(r => r.LinkType == ReservationWorkOrderBaseType && r.LinkDocEntry == docEntry && r.LinkLineNum == lineNumber && (r.LinkLineNum2 ?? 0) == 0 && (r.ReservationType == AssignedReservationType || r.ReservationType == PlannedReservationType));
    }

    internal IQueryable<ReservationDB> BuildDemandStockQuery(IReadOnlyCollection<int> baseEntries)
    {
        return beasContext.Reservations.AsNoTracking()
            .Where(r => r.ReservationType == StockReservationType && r.BaseDocEntry != null && baseEntries.Contains(r.BaseDocEntry.Value));
    }

    internal IQueryable<DemandDocumentRow> BuildSalesOrderDemandLinesQuery(IReadOnlyCollection<int> baseEntries)
    {
        // Each line is paired with its order header, so every row carries the customer and
        // document number, with OpenInvQty used as the open quantity.
        return beasContext.SalesOrders.AsNoTracking().Join(
                beasContext.SalesOrderLines.AsNoTracking(),
                order => order.DocEntry,
                line => line.DocEntry,
                (order, line) => new { order, line })
            .Where(x => baseEntries.Contains(x.order.DocEntry))
            .Select(x => new DemandDocumentRow(x.order.DocEntry, x.line.LineNum, x.order.DocNum, x.line.VisOrder, x.order.CardCode, x.order.CardName, x.line.OpenInvQty, x.line.ShipDate));
    }
}
