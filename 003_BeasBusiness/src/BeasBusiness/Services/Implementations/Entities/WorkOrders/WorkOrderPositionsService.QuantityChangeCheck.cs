/*
 * Reports whether reservations are tied to one work-order position, so a caller can weigh a
 * quantity change. It first checks that the position exists, then runs two reservation checks one
 * after the other and returns both flags with the position's keys.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        public async Task<WorkOrderPositionQuantityChangeCheckDto> CheckQuantityChangeAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct = default)
        {
            // Awaited ahead of both reservation queries; it is not passed the cancellation token.
            await EnsureExistsAsync(docEntry, lineNumber);

            // The link type is null-coalesced and trimmed before comparing, so padded stored
            // values still match; AnyAsync stops at the first hit and nothing is tracked.
            var hasLinkedReservations = await beasContext.Reservations
                .AsNoTracking()
                .AnyAsync(r =>
                    (r.LinkType ?? "").Trim() == ReservationWorkOrderBaseType
                    && r.LinkDocEntry == docEntry
                    && r.LinkLineNum == lineNumber,
                    ct);

            // The material check runs inside the initializer, after the linked-reservation query,
            // so the two context queries never overlap.
            return new WorkOrderPositionQuantityChangeCheckDto
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                HasLinkedReservations = hasLinkedReservations,
                HasMaterialReservations = await HasPositionReservationAsync(docEntry, lineNumber, ct)
            };
        }
    }
}
