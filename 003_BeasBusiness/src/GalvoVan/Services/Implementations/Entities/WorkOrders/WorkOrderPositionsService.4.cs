using GalvoVan.Data;
using GalvoVan.Models.Admin;
using GalvoVan.Models.WorkOrder;
using GalvoVan.Models.WorkOrder.WorkOrderMaterial;
using GalvoVan.Models.WorkOrder.WorkOrderPosition;
using GalvoVan.Models.WorkOrder.WorkOrderPositionStructure;
using GalvoVan.Models.WorkOrder.WorkOrderRouting;
using GalvoVan.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using GalvoVan.Models.Reservation;
using GalvoVan.Others.Cache;
using GalvoVan.Others.WorkOrderInformation;
using GalvoVan.Others.WorkOrders.Explosion;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Others;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace GalvoVan.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    private async Task<bool> HasPositionReservationAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        var reservationDisabledVariable = await ReadCompanySetupAsync(ReservationDisabledVariable, ct);
        if (reservationDisabledVariable?.Trim().ToUpperInvariant() == "J")
            return false;

        var hasMaterialReservation = await briletroContext.Reservations
            .AsNoTracking()
            .AnyAsync(r =>
                r.ReservationType == "S" &&
                ((r.BaseType ?? "").Trim() == ReservationWorkOrderBaseType) &&
                r.BaseDocEntry == docEntry &&
                r.BaseLineNum == lineNumber &&
                briletroContext.WorkOrderMaterials.Any(m =>
                    m.DocEntry == docEntry &&
                    m.LineNumber == lineNumber &&
                    m.BomLineId == r.BaseLineNum2 &&
                    m.Closed == false),
                ct);

        return hasMaterialReservation;
    }
}
