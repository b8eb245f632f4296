/*
 * Exposes weight units as a read-only collection; the injected repository's query is handed to the
 * response with no filtering or paging added here.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Exceptions;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.WeightUnits;

/// <summary>
/// Read-only access to Weight Units (OWGT).
/// </summary>
[Route("api/renriza/WeightUnits")]
[Tags("Weight Units")]
[RequirePermission("units-of-measure", AccessLevel.Read)]
public class WeightUnitsController : BaseODataController
{
    /// <summary>
    /// Repository that supplies the weight unit query; assigned once by the constructor and only
    /// read afterwards.
    /// </summary>
    private readonly IWeightUnitsRepository weightUnitsService;

    public WeightUnitsController(IWeightUnitsRepository weightUnitsService)
    {
        this.weightUnitsService = weightUnitsService;
    }

    /// <summary>
    /// Returns an OData-queryable collection of weight units.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WeightUnitDto>), 200)]
    public ActionResult<IQueryable<WeightUnitDto>> Get()
    {
        // The query is passed to Ok without being enumerated, so no rows are read inside this
        // method.
        return Ok(weightUnitsService.Get());
    }
}
