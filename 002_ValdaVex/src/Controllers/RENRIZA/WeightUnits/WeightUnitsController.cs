/*
 * Exposes the weight unit list read-only through a single GET that forwards to the injected weight
 * units repository.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WeightUnits;

[Route("api/renriza/WeightUnits")]
[Tags("Weight Units")]
[RequirePermission("units-of-measure", BeasBusiness.Models.Permission.AccessLevel.View)]// Quyền data trọng lượng
public class WeightUnitsController : BaseODataController
{
    private readonly IWeightUnitsRepository weightUnitsService;

    public WeightUnitsController(IWeightUnitsRepository weightUnitsService)
    {
        this.weightUnitsService = weightUnitsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WeightUnitDto>), 200)]
    public ActionResult<IQueryable<WeightUnitDto>> Get()
    {
        // The queryable is returned unmaterialized and is enumerated only when the response is
        // written; this class has no by-key or write routes.
        return Ok(weightUnitsService.Get());
    }
}
