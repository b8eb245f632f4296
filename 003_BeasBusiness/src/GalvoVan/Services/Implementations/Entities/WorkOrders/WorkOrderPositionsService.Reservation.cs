/*
 * Tells whether a work order position holds a reservation of type S on one of its still open
 * material lines. It answers false at once when the company setup switches reservations off.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private async Task<bool> HasPositionReservationAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        var reservationDisabledVariable = await ReadCompanySetupAsync(ReservationDisabledVariable, ct);
        // The value is trimmed and upper-cased, so "j" and " J " also disable the check; null or
        // any other value keeps it on.
        if (reservationDisabledVariable?.Trim().ToUpperInvariant() == "J")
            return false;

        // Runs as one database query. The nested Any ties the reservation's BaseLineNum2 to the
        // BomLineId of an open material line of the same position. A null BaseType compares as
        // empty.
        return await beasContext.Reservations
            .AsNoTracking()
            .AnyAsync(r =>
                r.ReservationType == "S" &&
                ((r.BaseType ?? "").Trim() == ReservationWorkOrderBaseType) &&
                r.BaseDocEntry == docEntry &&
                r.BaseLineNum == lineNumber &&
                beasContext.WorkOrderMaterials.Any(m =>
                    m.DocEntry == docEntry &&
                    m.LineNumber == lineNumber &&
                    m.BomLineId == r.BaseLineNum2 &&
                    m.Closed == false),
                ct);
    }
}
