using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.UnitDecimals;

/// <summary>
/// Read of the per-UoM display decimals. The payload is a minimal array of
/// <c>{ UomCode, Decimals }</c>.
/// </summary>
[Route("api/renriza/UnitDecimals")]
[Tags("Units of Measure")]
public class UnitDecimalsController : BaseODataController
{
    private readonly IUnitsOfMeasureRepository unitsOfMeasureService;

    public UnitDecimalsController(IUnitsOfMeasureRepository unitsOfMeasureService)
    {
        this.unitsOfMeasureService = unitsOfMeasureService;
    }

    /// GET api/renriza/UnitDecimals — every UoM master with its current decimals.
    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<BeasBusiness.Models.UnitOfMeasure.UnitDecimalsDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get(CancellationToken ct)
    {
        // The projection runs in the query, so only the code and decimals columns are read. The
        // cancellation token stops the database call if the client aborts.
        var rows = await unitsOfMeasureService.Get()
            .Select(unit => new BeasBusiness.Models.UnitOfMeasure.UnitDecimalsDto
            {
                UomCode = unit.UomCode,
                Decimals = unit.Decimals
            })
            .ToListAsync(ct);

        // PascalCase is forced so the array keeps the UomCode and Decimals names documented above.
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }
}
