/*
 * Loads the sales-order-to-production-order grid from a posted query object, guarded by read
 * access to so-to-po. The single action checks the body, normalizes it and passes it with the
 * cancellation token to the repository, returning the wrapped results as 200.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.SalesOrdersToProductionOrders
{
    using BeasBusiness.Models.SalesOrdersToProductionOrders;
    using BeasBusiness.Others.Shared;
    using BeasBusiness.Services.Repositories.Views;
    using Microsoft.AspNetCore.Http;

    [ApiController]
    [Route("api/views/sales-orders-to-production-orders")]
    [Tags("Views")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("so-to-po", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class SalesOrdersToProductionOrdersController : ControllerBase
    {
        private readonly ISalesOrdersToProductionOrdersRepository salesOrdersToProductionOrdersService;
        private readonly ILogger<SalesOrdersToProductionOrdersController> logger;

        public SalesOrdersToProductionOrdersController(
            ISalesOrdersToProductionOrdersRepository salesOrdersToProductionOrdersService,
            ILogger<SalesOrdersToProductionOrdersController> logger)
        {
            this.salesOrdersToProductionOrdersService = salesOrdersToProductionOrdersService;
            this.logger = logger;
        }

        [HttpPost("grid")]
        [ProducesResponseType(typeof(BeasResults<SalesOrdersToProductionOrdersDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<BeasResults<SalesOrdersToProductionOrdersDto>>> GetGrid(CancellationToken cancellationToken, [FromBody] SalesOrdersToProductionOrdersGridQuery query)
        {
            if (query == null)
            {
                // A null body is refused with an ArgumentException here, before the next line
                // would call Normalize on a null reference.
                throw new ArgumentException("Query body is required.");
            }
            // Normalize is called before the load so that the repository receives the query after
            // normalization rather than as it was first bound.
            query.Normalize();

            var result = await salesOrdersToProductionOrdersService.LoadGridAsync(query, cancellationToken);
            return Ok(result);
        }
    }
}
