/*
 * Serves a single queryable list of serial numbers from the injected repository. The class-level
 * RequirePermissionAny attribute names three permissions at Read level.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.SerialNumbers;

[Route("api/renriza/SerialNumbers")]
[Tags("Serial Numbers")]
[RequirePermissionAny(AccessLevel.Read, "internal-maintenance", "external-maintenance", "batch-tracing")]
public class SerialNumbersController : BaseODataController
{
    private readonly ISerialNumbersRepository serialNumbersService;

    public SerialNumbersController(ISerialNumbersRepository serialNumbersService)
    {
        this.serialNumbersService = serialNumbersService;
    }

    /// <summary>
    /// Consulta todas las series
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    public ActionResult<IQueryable<SerialNumberDto>> Get()
    {
        // The query is returned unenumerated, so it executes while the response is written.
        return Ok(serialNumbersService.Get());
    }
}
