/*
 * Decides whether a work order position may be deleted, without changing any data. It loads the
 * position, gathers the line numbers returned by CollectPositionAndSubassembliesAsync, and then
 * runs a fixed series of existence queries against related tables. The first query that finds a
 * match ends the method through Blocked with the matching WorkOrderPositionDeleteBlocker. Only
 * when every check comes back empty is the result marked deletable with no blocker.
 */
using BeasBusiness.Models.Project;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Throws KeyNotFoundException when the position does not exist, so a missing position is
        /// not reported as a blocker. The order of the checks decides which blocker is reported: a
        /// position that is both linked to a project and has time bookings reports LinkedToProject.
        /// </summary>
        public async Task<WorkOrderPositionDeleteCheckDto> CheckDeleteAsync(
           int docEntry,
           int lineNumber,
           CancellationToken ct = default)
        {
            // Every query here uses AsNoTracking because the results are only read, so nothing is
            // attached to the context.
            WorkOrderPositionDB? position = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .FirstOrDefaultAsync(
                    p => p.DocEntry == docEntry && p.LineNumber == lineNumber,
                    ct);

            if (position == null)
            {
                throw new KeyNotFoundException(
                    $"WorkOrderPosition with DocEntry '{docEntry}' and LineNumber '{lineNumber}' not found.");
            }

            // The later checks all match against this list, so a record on any listed line blocks
            // the deletion, not only a record on the requested line.
            List<int> affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

            // The affected line numbers are set before any check runs, so they are returned even
            // when deletion is blocked.
            WorkOrderPositionDeleteCheckDto dto = new()
            {
                AffectedLineNumbers = affected
            };

            // Unlike the later checks, this one compares only the requested line number and
            // ignores the other affected lines.
            bool projectRef = await beasContext.Projects
                .AsNoTracking()
                .AnyAsync(
                    p => p.WorkOrderDocEntry == docEntry && p.WorkOrderLineNumber == lineNumber,
                    ct);

            if (projectRef)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.LinkedToProject);
            }

            // A null CanModifyWo becomes 0 through GetValueOrDefault, so a missing flag blocks
            // deletion just like an explicit 0. Only the requested position's flag is read here,
            // not the flags of the other affected lines.
            if (position.CanModifyWo.GetValueOrDefault() == 0)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.ChangesNotAllowed);
            }

            // EF Core translates affected.Contains into an SQL IN over the list values.
            bool productionTimes = await beasContext.ProductionTimes
                .AsNoTracking()
                .AnyAsync(x => x.BelnrId == docEntry && affected.Contains(x.BelposId), ct);

            if (productionTimes)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasTimeBookings);
            }

            bool timeReceipts = await beasContext.WorkOrderTimeReceipts
                .AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct);

            if (timeReceipts)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasOpenTimeReceipts);
            }

            // The null test comes before .Value, so QC orders without a production position never
            // match.
            bool qcOrders = await beasContext.QcOrders
                .AsNoTracking()
                .AnyAsync(
                    x => x.ProductionDocEntry == docEntry &&
                         x.ProductionPositionId != null &&
                         affected.Contains(x.ProductionPositionId.Value),
                    ct);

            if (qcOrders)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasQcOrders);
            }

            // The purchase invoice, purchase order, transfer request and stock transfer checks
            // share one pattern: work order id plus a non-null position id that appears in the
            // affected list.
            bool purchaseInvoices = await beasContext.PurchaseInvoiceLines
                .AsNoTracking()
                .AnyAsync(
                    x => x.WoId == docEntry &&
                         x.WoPosId != null &&
                         affected.Contains(x.WoPosId.Value),
                    ct);

            if (purchaseInvoices)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasPurchaseInvoiceLines);
            }

            bool purchaseOrders = await beasContext.PurchaseOrderLines
                .AsNoTracking()
                .AnyAsync(
                    x => x.WoId == docEntry &&
                         x.WoPosId != null &&
                         affected.Contains(x.WoPosId.Value),
                    ct);

            if (purchaseOrders)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasPurchaseOrderLines);
            }

            bool transferRequests = await beasContext.TransferRequestLines
                .AsNoTracking()
                .AnyAsync(
                    x => x.WoId == docEntry &&
                         x.WoPosId != null &&
                         affected.Contains(x.WoPosId.Value),
                    ct);

            if (transferRequests)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasTransferRequestLines);
            }

            bool stockTransfers = await beasContext.StockTransferLines
                .AsNoTracking()
                .AnyAsync(
                    x => x.WoId == docEntry &&
                         x.WoPosId != null &&
                         affected.Contains(x.WoPosId.Value),
                    ct);

            if (stockTransfers)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasStockTransferLines);
            }

            // Reservations match only when their base type equals ReservationWorkOrderBaseType,
            // together with this document entry and an affected base line.
            bool reservations = await beasContext.Reservations
                .AsNoTracking()
                .AnyAsync(
                    x => x.BaseType == ReservationWorkOrderBaseType &&
                         x.BaseDocEntry == docEntry &&
                         x.BaseLineNum != null &&
                         affected.Contains(x.BaseLineNum.Value),
                    ct);

            if (reservations)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasReservations);
            }

            // A null or zero QuantityMade counts as nothing produced. Any other value blocks, so a
            // quantity of -1 also blocks deletion.
            bool producedQuantity = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .AnyAsync(
                    x => x.DocEntry == docEntry &&
                         affected.Contains(x.LineNumber) &&
                         x.QuantityMade != null &&
                         x.QuantityMade != 0,
                    ct);

            if (producedQuantity)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasProducedQuantity);
            }

            // Booked BOM material follows the same rule: null or zero is ignored, and any other
            // booked quantity on an affected line blocks.
            bool bookedMaterial = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .AnyAsync(
                    x => x.DocEntry == docEntry &&
                         affected.Contains(x.LineNumber) &&
                         x.BookedQuantity != null &&
                         x.BookedQuantity != 0,
                    ct);

            if (bookedMaterial)
            {
                return Blocked(dto, WorkOrderPositionDeleteBlocker.HasBookedBomQuantity);
            }

            // Reached only when no check above returned early.
            dto.CanDelete = true;
            dto.Blocker = WorkOrderPositionDeleteBlocker.None;
            return dto;
        }
    }
}
