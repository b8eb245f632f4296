/*
 * Gives read-only access to MRP recommendation detail lines, returning the repository's query
 * unchanged with 200. The permission checked is Read on "mrp-scenarios", not a resource of its
 * own.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.MrpDetails;

/// <summary>
/// Linhas de detalhe das recomendações do cálculo de MRP, em leitura OData.
/// Leitura apenas.
/// </summary>
[Route("api/renriza/MrpDetails")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)]
public class MrpDetailsController : BaseODataController
{
    private readonly IMrpDetailsRepository mrpDetailsService;

    public MrpDetailsController(IMrpDetailsRepository mrpDetailsService)
    {
        this.mrpDetailsService = mrpDetailsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpDetailDto>), 200)]
    public ActionResult<IQueryable<MrpDetailDto>> Get() => this.Ok(this.mrpDetailsService.Get());
}
