/*
 * Decides whether a work order position may be deleted, and reports the outcome in a DTO rather
 * than throwing, except when the position itself does not exist. It first collects the position's
 * line number plus its recursive subassembly chain through CollectPositionAndSubassembliesAsync.
 * It then runs a fixed sequence of existence queries, each scoped to the work order's DocEntry and
 * to those affected lines. The first query that finds a dependent record ends the check by
 * returning Blocked with the matching blocker. Every read uses AsNoTracking and nothing is cached,
 * so each call reflects the database at that moment.
 */
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.PurchaseInvoice;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.StockTransfer;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    // Loesch-Regel-Pruefung fuer Arbeitsgangs-Positionen: NIEMALS puffern - der Check
    // muss unmittelbar im Moment der Entscheidung gelten (keine Race Conditions).
    public partial class WorkOrderPositionsService
    {
        /// <summary>
        /// Throws EntityNotFoundException when no row matches docEntry and lineNumber; in every
        /// other case it returns the DTO, blocked or not.
        /// </summary>
        public async Task<WorkOrderPositionDeleteCheckDto> CanDeleteAsync(int docEntry, int lineNumber, CancellationToken ct = default)
        {
            var entity = await this.beasContext.WorkOrdersPositions.AsNoTracking().FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct) ?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

            // RekursivToo: betroffene AG-Zeilen = diese + rekursive Sub-Baugruppen-Kette.
            var affected = await this.CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

            // AffectedLineNumbers is filled before any check runs, so even a blocked result shows
            // which lines the deletion would have covered.
            var result = new WorkOrderPositionDeleteCheckDto { AffectedLineNumbers = affected };

            // 0.) Aenderungen nicht erlaubt (CanModifyWo leer oder 0) -> nichts geht mehr.
            bool woLocked = entity.CanModifyWo.GetValueOrDefault() == 0;

            // 1.) Projekt-Verknuepfung
            bool linkedToProject = await this.beasContext.Projects.AsNoTracking().AnyAsync(p => p.WorkOrderDocEntry == docEntry && p.WorkOrderLineNumber == lineNumber, ct);
            // The project link is tested before the lock flag, so a position that is both locked
            // and linked to a project reports LinkedToProject instead of ChangesNotAllowed.
            if (linkedToProject)
                return Blocked(result, WorkOrderPositionDeleteBlocker.LinkedToProject);

            // Both a null and a zero CanModifyWo lock the work order: a null value passes through
            // GetValueOrDefault as 0, which compares equal to 0.
            if (woLocked)
                return Blocked(result, WorkOrderPositionDeleteBlocker.ChangesNotAllowed);

            // 2.) Produktionszeiten
            bool hasTimeBookings = await this.beasContext.ProductionTimes.AsNoTracking().AnyAsync(x => x.BelnrId == docEntry && affected.Contains(x.BelposId), ct);
            if (hasTimeBookings)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasTimeBookings);

            // 3.) Zeitabschlussbelege
            bool hasOpenTimeReceipts = await this.beasContext.WorkOrderTimeReceipts.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct);
            if (hasOpenTimeReceipts)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasOpenTimeReceipts);

            // 4.) QC-Vorgaenge
            bool hasQcOrders = await this.beasContext.QcOrders.AsNoTracking().AnyAsync(x => x.ProductionDocEntry == docEntry && x.ProductionPositionId != null && affected.Contains(x.ProductionPositionId.Value), ct);
            // Rows whose nullable position column is null are filtered out before .Value is read,
            // so records without a position link never count as blockers.
            if (hasQcOrders)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasQcOrders);

            // 5.) Einkaufsrechnungspositionen
            bool hasInvLines = await this.beasContext.PurchaseInvoiceLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct);
            if (hasInvLines)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasPurchaseInvoiceLines);

            // 6.) Einkaufsbestellpositionen
            bool hasPoLines = await this.beasContext.PurchaseOrderLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct);
            if (hasPoLines)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasPurchaseOrderLines);

            // 7.) Materialbedarfspositionen
            bool hasTrLines = await this.beasContext.TransferRequestLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct);
            if (hasTrLines)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasTransferRequestLines);

            // 8.) Wareneingangsabschlagspositionen
            bool hasStLines = await this.beasContext.StockTransferLines.AsNoTracking().AnyAsync(x => x.WoId == docEntry && x.WoPosId != null && affected.Contains(x.WoPosId.Value), ct);
            if (hasStLines)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasStockTransferLines);

            // 9.) Reservierungen (AG-Beleg = BaseType + BaseDocEntry=AG-DocEntry + BaseLineNum=LineNumber)
            bool hasRsrv = await this.beasContext.Reservations.AsNoTracking().AnyAsync(x => x.BaseType == ReservationWorkOrderBaseType && x.BaseDocEntry == docEntry && x.BaseLineNum != null && affected.Contains(x.BaseLineNum.Value), ct);
            // Requiring BaseType to equal ReservationWorkOrderBaseType stops reservations from
            // other document types that share the same DocEntry number from blocking.
            if (hasRsrv)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasReservations);

            // 10.) Produzierte Menge != 0 (Fertigungsschritt erfasst)
            bool hasProduced = await this.beasContext.WorkOrdersPositions.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber) && x.QuantityMade != null && x.QuantityMade != 0, ct);
            // Null and 0 both count as nothing produced; any other QuantityMade, negative
            // included, blocks the deletion.
            if (hasProduced)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasProducedQuantity);

            // 11.) Bedarfspositionsmenge != 0 (Komponente reserviert/beschafft)
            bool hasBookedBom = await this.beasContext.WorkOrderMaterials.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber) && x.BookedQuantity != null && x.BookedQuantity != 0, ct);
            if (hasBookedBom)
                return Blocked(result, WorkOrderPositionDeleteBlocker.HasBookedBomQuantity);

            // Reached only when the lock flag is clear and all eleven existence queries found
            // nothing, so the result is marked deletable with no blocker.
            result.CanDelete = true;
            result.Blocker = WorkOrderPositionDeleteBlocker.None;
            return result;
        }
    }
}
