/*
 * Decides whether a work order material line may be deleted by looking for records in other tables
 * that still refer to it. When the caller passes position line numbers, it first checks whether
 * those positions of the same work order have production times, time receipts, QC orders, purchase
 * or transfer documents, reservations, made quantities, booked material or stock transfers. It
 * then checks the line itself for booked quantity and for reservations or purchase, transfer and
 * stock documents that match its line number and BOM line id. Every query is a read-only existence
 * test run one after another, and the first hit returns false.
 */
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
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
        /// Returns true only when no check finds a dependent record. The numbers in below are
        /// treated as position line numbers within line.DocEntry; an empty collection skips the
        /// whole position block, and only the line-level checks run.
        /// </summary>
        private async Task<bool> CanDeleteInternalPositionLineAsync(
            WorkOrderMaterialDB line,
            IReadOnlyCollection<int> below,
            CancellationToken cancellationToken)
        {
            if (below.Count > 0)
            {
                // Copies the numbers into a list so that each query's Contains call can be
                // translated by EF Core into a set-membership filter in SQL.
                var lines = below.ToList();

                // Each test uses AnyAsync, so the database only has to find one matching row.
                // Returning at the first hit means the later, independent queries are never sent.
                var hasProduction = await beasContext.ProductionTimes
                    .AsNoTracking()
                    .AnyAsync(x => x.BelnrId == line.DocEntry
                                && lines.Contains(x.BelposId), cancellationToken);
                if (hasProduction) return false;

                var hasTimeReceipt = await beasContext.WorkOrderTimeReceipts
                    .AsNoTracking()
                    .AnyAsync(x => x.DocEntry == line.DocEntry
                                && lines.Contains(x.LineNumber), cancellationToken);
                if (hasTimeReceipt) return false;

                // The null test comes before .Value so that QC orders without a position are
                // excluded instead of being evaluated.
                var hasQc = await beasContext.QcOrders
                    .AsNoTracking()
                    .AnyAsync(x => x.ProductionDocEntry == line.DocEntry
                                && x.ProductionPositionId != null
                                && lines.Contains(x.ProductionPositionId.Value), cancellationToken);
                if (hasQc) return false;

                var hasInvoice = await beasContext.PurchaseInvoiceLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == line.DocEntry
                                && x.WoPosId != null
                                && lines.Contains(x.WoPosId!.Value), cancellationToken);
                if (hasInvoice) return false;

                var hasPurchaseOrder = await beasContext.PurchaseOrderLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == line.DocEntry
                                && x.WoPosId != null
                                && lines.Contains(x.WoPosId!.Value), cancellationToken);
                if (hasPurchaseOrder) return false;

                var hasTransferRequest = await beasContext.TransferRequestLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == line.DocEntry
                                && x.WoPosId != null
                                && lines.Contains(x.WoPosId!.Value), cancellationToken);
                if (hasTransferRequest) return false;

                // Restricting to the work order base type keeps reservations from other document
                // types that share the same DocEntry number from blocking the delete.
                var hasReservation = await beasContext.Reservations
                    .AsNoTracking()
                    .AnyAsync(x => x.BaseType == ReservationWorkOrderBaseType
                                && x.BaseDocEntry == line.DocEntry
                                && x.BaseLineNum != null
                                && lines.Contains(x.BaseLineNum!.Value), cancellationToken);
                if (hasReservation) return false;

                // A position counts as started only when QuantityMade is set and non-zero. For
                // example, null or 0 lets the check pass, while 2 blocks the delete.
                var hasProgress = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .AnyAsync(x => x.DocEntry == line.DocEntry
                                && lines.Contains(x.LineNumber)
                                && x.QuantityMade != null
                                && x.QuantityMade != 0, cancellationToken);
                if (hasProgress) return false;

                var hasTakenMaterial = await beasContext.WorkOrderMaterials
                    .AsNoTracking()
                    .AnyAsync(x => x.DocEntry == line.DocEntry
                                && lines.Contains(x.LineNumber)
                                && x.BookedQuantity != null
                                && x.BookedQuantity != 0, cancellationToken);
                if (hasTakenMaterial) return false;

                var hasStockTransfer = await beasContext.StockTransferLines
                    .AsNoTracking()
                    .AnyAsync(x => x.WoId == line.DocEntry
                                && x.WoPosId != null
                                && lines.Contains(x.WoPosId!.Value), cancellationToken);
                if (hasStockTransfer) return false;
            }

            // Only a positive booked quantity on the line itself blocks deletion. A quantity of
            // zero falls through to the link checks below.
            if (line.BookedQuantity > 0) return false;

            // The line-level checks identify this exact material line by work order, position line
            // number and BOM line id. Reservations hold the BOM line id in BaseLineNum2, and
            // purchase and transfer lines hold it in WoOperationId.
            var linkedReservation = await beasContext.Reservations
                .AsNoTracking()
                .AnyAsync(x => x.BaseType == ReservationWorkOrderBaseType
                            && x.BaseDocEntry == line.DocEntry
                            && x.BaseLineNum == line.LineNumber
                            && x.BaseLineNum2 == line.BomLineId, cancellationToken);
            if (linkedReservation) return false;

            var linkedInvoice = await beasContext.PurchaseInvoiceLines
                .AsNoTracking()
                .AnyAsync(x => x.WoId == line.DocEntry
                            && x.WoPosId == line.LineNumber
                            && x.WoOperationId == line.BomLineId, cancellationToken);
            if (linkedInvoice) return false;

            var linkedPurchaseOrder = await beasContext.PurchaseOrderLines
                .AsNoTracking()
                .AnyAsync(x => x.WoId == line.DocEntry
                            && x.WoPosId == line.LineNumber
                            && x.WoOperationId == line.BomLineId, cancellationToken);
            if (linkedPurchaseOrder) return false;

            var linkedTransferRequest = await beasContext.TransferRequestLines
                .AsNoTracking()
                .AnyAsync(x => x.WoId == line.DocEntry
                            && x.WoPosId == line.LineNumber
                            && x.WoOperationId == line.BomLineId, cancellationToken);
            if (linkedTransferRequest) return false;

            var linkedStockTransfer = await beasContext.StockTransferLines
                .AsNoTracking()
                .AnyAsync(x => x.WoId == line.DocEntry
                            && x.WoPosId == line.LineNumber
                            && x.WoOperationId == line.BomLineId, cancellationToken);
            // The last query's result is inverted, so any stock transfer linked to the line blocks
            // deletion, and its absence means every check passed.
            return !linkedStockTransfer;
        }
    }
}
