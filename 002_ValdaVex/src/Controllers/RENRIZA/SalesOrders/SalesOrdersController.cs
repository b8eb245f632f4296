/*
 * Gives read-only access to sales orders as a queryable list and a lookup by integer key. Both are
 * served from the injected sales orders repository under the sales-orders Read permission.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.SalesOrders;

[Route("api/renriza/SalesOrders")]
[Tags("SalesOrders")]
[RequirePermission("sales-orders", AccessLevel.Read)]
public class SalesOrdersController : BaseODataController
{
    private readonly ISalesOrdersRepository salesOrdersRepository;

    public SalesOrdersController(ISalesOrdersRepository salesOrdersRepository)
    {
        this.salesOrdersRepository = salesOrdersRepository;
    }

    /// <summary>
    /// Lista todas las órdenes de venta
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<SalesOrderDto>), 200)]
    public ActionResult<IQueryable<SalesOrderDto>> Get()
    {
        return Ok(salesOrdersRepository.Get());
    }

    /// <summary>
    /// The int constraint keeps non-numeric keys from matching this route. A missing order yields
    /// the SALES_ORDER not-found result with the key; otherwise the order is returned with 200.
    /// </summary>
    [HttpGet("{key:int}")]
    [ProducesResponseType(typeof(SalesOrderDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<SalesOrderDto>> Get([FromRoute] int key)
    {
        var result = await salesOrdersRepository.GetByKeyAsync(key);
        return result is null ? RENRIZANotFound("SALES_ORDER", key) : Ok(result);
    }
}
