/*
 * Returns unreserved stock for an item as a queryable, readable by anyone with R on at least one
 * of four inventory screens. The action builds an optional work-order requester from the query,
 * trims the codes and awaits the repository, then wraps the materialized rows.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.UnreservedStocks
{
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;

    [Route("api/renriza/UnreservedStocks")]
    [Tags("Unreserved Stocks")]
    [ValdaVex.Infrastructure.Authorization.RequirePermissionAny(
        BeasBusiness.Models.Permission.AccessLevel.R,
        "goods-issue", "goods-receipt", "stock-transfer", "goods-receipt-po")]
    public class UnreservedStocksController : BaseODataController
    {
        private readonly IReservationsRepository reservationsService;

        public UnreservedStocksController(IReservationsRepository reservationsService)
        {
            this.reservationsService = reservationsService;
        }

        /// <summary>
        /// Returns the unreserved stock rows for an item, optionally limited to a warehouse
        /// and evaluated for a requesting work order position.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Reservation.UnreservedStockDto>), 200)]
        public async Task<ActionResult<IQueryable<BeasBusiness.Models.Reservation.UnreservedStockDto>>> Get(
            [FromQuery] string? itemCode,
            [FromQuery] string? warehouseCode,
            [FromQuery] int?    workOrderId,
            [FromQuery] int?    positionId,
            [FromQuery] int?    bomLineId,
            CancellationToken   cancellationToken = default)
        {
            // A requester is built only when both the work order and position ids are positive;
            // for example, workOrderId=5 with positionId=0 gives none. A bomLineId below zero,
            // such as -1, is dropped to null, while 0 is kept.
            BeasBusiness.Models.Reservation.WorkOrderReservationOwner? requester =
                workOrderId is > 0 && positionId is > 0
                    ? new BeasBusiness.Models.Reservation.WorkOrderReservationOwner(
                        workOrderId.Value,
                        positionId.Value,
                        bomLineId is >= 0 ? bomLineId : null)
                    : null;

            var rows = await reservationsService.GetUnreservedStockAsync(
                (itemCode ?? "").Trim(),
                (warehouseCode ?? "").Trim(),
                requester,
                cancellationToken);

            // AsQueryable wraps rows that are already loaded, so any further query composition
            // runs in memory over this list.
            return Ok(rows.AsQueryable());
        }
    }
}
