/*
 * Gives read-only access to sales orders under api/renriza/SalesOrders. It offers a flat query of
 * all orders and a lookup by integer DocEntry, both delegated to the injected sales-orders
 * repository and both under the class-level Read permission on sales-orders.
 */
using BeasBusiness.Models.Permission;
using Microsoft.AspNetCore.Mvc;

using ValdaVex.Others.Authorization;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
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
    /// Get all sales orders.
    /// </summary>
    /// <returns>Sales Orders</returns>
    [HttpGet()]
    [ProducesResponseType(typeof(IQueryable<SalesOrderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SalesOrderDto>> Get()
    {
        // Returned as an unenumerated query, which executes when the response is written.
        return Ok(salesOrdersRepository.Get());
    }

    
    /// <summary>
    /// Get single sales order by its DocEntry key.
    /// </summary>
    /// <returns>Sales Order</returns>
    [HttpGet("{key:int}")]
    [ProducesResponseType(typeof(SalesOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<SalesOrderDto>> Get([FromRoute] int key)
    {
        // Because of the int route constraint, only numeric segments reach this action; a request
        // such as SalesOrders/abc does not match it.
        var dto = await salesOrdersRepository.GetByKeyAsync(key);
        // A missing order produces a not-found result that carries the requested DocEntry key.
        if (dto == null)
            return RENRIZANotFound("SalesOrder", ("DocEntry", key));

        return Ok(dto);
    }


   
}
