using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MrpOrders;

/// <summary>
/// Cabeçalho das recomendações do cálculo de MRP, em leitura OData.
/// Leitura apenas; a permissão exigida é a do recurso do cenário ("mrp-scenarios").
/// </summary>
[Route("api/renriza/MrpOrders")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)]
public class MrpOrdersController : BaseODataController
{
    /// <summary>
    /// Get returns the repository query unmaterialised so OData query options can be applied to it
    /// before it runs.
    /// </summary>
    private readonly IMrpOrdersRepository mrpOrdersService;

    public MrpOrdersController(IMrpOrdersRepository mrpOrdersService)
    {
        this.mrpOrdersService = mrpOrdersService;
    }

    /// <summary>
    /// Reads use the "mrp-scenarios" permission rather than a resource of their own, so anyone who
    /// may read scenarios may read these results.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpOrderDto>), 200)]
    public ActionResult<IQueryable<MrpOrderDto>> Get() => this.Ok(this.mrpOrdersService.Get());
}
