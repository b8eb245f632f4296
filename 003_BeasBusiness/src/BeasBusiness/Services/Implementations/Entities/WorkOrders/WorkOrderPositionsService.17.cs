using BeasBusiness.Models.Admin;
using BeasBusiness.Models;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.SAPItem;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderDrafts;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingRWKZ;
using BeasBusiness.Services.DAO;
using BeasBusiness.Services.DAO.Implementations.General.Implementations;
using BeasBusiness.Services.Domain.EntityTransfer.TransferReservation;
using BeasBusiness.Services.Domain.EntityTransfer.TransferWorkOrderData;
using BeasBusiness.Services.Domain.EntityTransfer.TransferWorkOrderPosition;
using BeasBusiness.Services.Domain.Implementations.WorkOrder.WorkOrderPositions;
using BeasBusiness.Services.Domain.Implementations.WorkOrder.WorkOrderPositions.WorkOrderRoutings;
using BeasBusiness.Services.Domain.Implementations.WorkOrder.WorkOrderPost;
using BeasBusiness.Services.Domain.Implementations.WorkOrder.WorkOrderPost.WorkOrderPositionPost.TransferWorkOrderPositionDataFromSap;
using BeasBusiness.Services.Domain.Services.Entities;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using static BeasBusiness.Services.Domain.Tools.FilterConverter.Implementations.FilterConverterPackage;
using static BeasBusiness.Services.Domain.Tools.SapTimeConverter;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Read-only check that reports the reservation state of one position before its quantity
        /// is changed.
        /// </summary>
        public async Task<WorkOrderPositionQuantityChangeCheckDto> GetQuantityChangeCheckAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct = default)
        {
            // Runs first, so the reservation queries are reached only for a position that passed
            // this check.
            await EnsureExistsAsync(docEntry, lineNumber);

            // Null link types count as empty and padding is trimmed before the comparison, so
            // space-padded values still match. AnyAsync stops at the first hit, and nothing is
            // tracked because the rows are only tested.
            var hasLinkedReservations = await beasContext.Reservations
                .AsNoTracking()
                .AnyAsync(r =>
                    (r.LinkType ?? "").Trim() == ReservationWorkOrderBaseType
                    && r.LinkDocEntry == docEntry
                    && r.LinkLineNum == lineNumber,
                    ct);

            // The two flags are independent: one is for reservations linked to this position, the
            // other for open reservations on its materials. The material query starts only after
            // the first query has finished, because one context must not run queries concurrently.
            return new WorkOrderPositionQuantityChangeCheckDto
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                HasLinkedReservations = hasLinkedReservations,
                HasMaterialReservations = await HasOpenMaterialReservationsAsync(docEntry, lineNumber, ct)
            };
        }
    }
}
