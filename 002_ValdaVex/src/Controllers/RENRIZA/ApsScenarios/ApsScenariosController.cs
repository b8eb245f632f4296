/*
 * Read-only access to APS scenario records: a list query and a lookup by string key, both passed
 * through to the repository under the Aps scope. There are no write actions and no concurrency tag
 * on the keyed read.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ApsScenarios;

/// <summary>
/// Controller for APS Scenario master data.
/// </summary>
[Tags("APS Scenarios")]
[RequirePermission(Permission.Scope.Aps)]
[Route("api/renriza/ApsScenarios")]
public class ApsScenariosController : BaseODataController
{
    private readonly IApsScenariosRepository apsScenariosService;

    public ApsScenariosController(IApsScenariosRepository apsScenariosService)
    {
        this.apsScenariosService = apsScenariosService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ApsScenarioDto>), 200)]
    public ActionResult<IQueryable<ApsScenarioDto>> Get()
    {
        return Ok(apsScenariosService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ApsScenarioDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApsScenarioDto?>> Get([FromRoute] string key)
    {
        var result = await apsScenariosService.GetByKeyAsync(key);
        if (result == null)
        {
            // A missing key yields the shared not-found response labelled APS_SCENARIO, carrying
            // the requested key, instead of a null body.
            return RENRIZANotFound("APS_SCENARIO", key);
        }
        return Ok(result);
    }
}
