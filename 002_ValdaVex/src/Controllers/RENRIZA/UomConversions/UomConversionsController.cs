/*
 * Exposes unit-of-measure conversions, each identified by a from code, a to code and a conversion
 * type, and also checks and evaluates conversion formulas. Reads take the full three-part key from
 * the route, while update and delete take only the from and to codes from the query string, plus a
 * flag that asks the repository to handle the inverse conversion as well. Write and formula
 * responses are built as JsonResult with the PascalCase RENRIZA options instead of going through
 * Ok. All logic lives in the injected conversions repository; the controller only reads the
 * current user and forwards.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.UomConversions;

[Route("api/renriza/UomConversions")]
[Tags("UoM Conversions")]
[RequirePermission("units-of-measure", AccessLevel.Read)]
public class UomConversionsController : BaseODataController
{
    private readonly IUomConversionsRepository uomConversionsService;

    public UomConversionsController(IUomConversionsRepository uomConversionsService)
    {
        this.uomConversionsService = uomConversionsService;
    }

    /// GET api/renriza/UomConversions
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UomConversionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<UomConversionDto>> Get()
    {
        return Ok(uomConversionsService.Get());
    }

    /// GET api/renriza/UomConversions/{keyFromUomCode}/{keyToUomCode}/{keyConversionType}
    [HttpGet("{keyFromUomCode}/{keyToUomCode}/{keyConversionType}")]
    [ProducesResponseType(typeof(UomConversionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<UomConversionDto> Get(
        [FromRoute] string keyFromUomCode,
        [FromRoute] string keyToUomCode,
        [FromRoute] string keyConversionType)
    {
        var query = uomConversionsService.Get();
        // The single read runs synchronously. AsNoTracking tells EF Core not to track what it
        // loads, since the row is only returned. All three key parts must match: for example, GET
        // .../KG/G/STD finds only the row with FromUomCode KG, ToUomCode G and ConversionType STD.
        var item = query.AsNoTracking()
            .FirstOrDefault(x =>
                x.FromUomCode == keyFromUomCode &&
                x.ToUomCode == keyToUomCode &&
                x.ConversionType == keyConversionType);

        // The error names all three key parts that were looked for.
        if (item == null)
            return RENRIZANotFound("UOM_CONVERSION", keyFromUomCode, keyToUomCode, keyConversionType);

        return Ok(item);
    }

    /// POST api/renriza/UomConversions?applyToInverse
    [HttpPost]
    [RequirePermission("units-of-measure", AccessLevel.Create)]
    [ProducesResponseType(typeof(UomConversionSaveResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Post(
        [FromBody] UomConversionDto dto,
        [FromQuery] bool applyToInverse = false)
    {
        // applyToInverse defaults to false when the query string omits it; the repository's save
        // result is returned with 200, not 201.
        var result = await uomConversionsService.CreateAsync(dto, applyToInverse, GetCurrentUser());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// PUT api/renriza/UomConversions
    [HttpPut]
    [RequirePermission("units-of-measure", AccessLevel.Create)]
    [ProducesResponseType(typeof(UomConversionSaveResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Put(
        [FromQuery] string keyFromUomCode,
        [FromQuery] string keyToUomCode,
        [FromBody] UomConversionDto dto,
        [FromQuery] bool applyToInverse = false)
    {
        // Only the from/to pair identifies the row to update here, unlike the three-part key of
        // the GET route.
        var result = await uomConversionsService.UpdateAsync(keyFromUomCode, keyToUomCode, dto, applyToInverse, GetCurrentUser());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// DELETE api/renriza/UomConversions
    [HttpDelete]
    [RequirePermission("units-of-measure", AccessLevel.Create)]
    [ProducesResponseType(typeof(UomConversionDeleteResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(
        [FromQuery] string keyFromUomCode,
        [FromQuery] string keyToUomCode,
        [FromQuery] bool deleteInverse = false)
    {
        // The body carries only the inverse outcome the repository reports, so callers learn what
        // happened to the reverse conversion when deleteInverse is set.
        var inverseOutcome = await uomConversionsService.DeleteAsync(keyFromUomCode, keyToUomCode, deleteInverse);
        return new JsonResult(new UomConversionDeleteResult { InverseOutcome = inverseOutcome }, RenrizaJsonOptions.PascalCase);
    }

    // ─── RENRIZA-only endpoints ──────────────────────────────────────────────────

    /// POST api/renriza/UomConversions/CheckFormula
    [HttpPost("CheckFormula")]
    [ProducesResponseType(typeof(UomConversionFormulaCheck), StatusCodes.Status200OK)]
    public IActionResult CheckFormula([FromBody] UomConversionFormulaCheckRequest request)
    {
        // Only the Formula text of the request reaches the repository, and the check runs
        // synchronously.
        var result = uomConversionsService.CheckFormula(request.Formula);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// POST api/renriza/UomConversions/Evaluate
    [HttpPost("Evaluate")]
    [ProducesResponseType(typeof(UomConversionEvaluateResult), StatusCodes.Status200OK)]
    public IActionResult Evaluate([FromBody] UomConversionEvaluateRequest request)
    {
        var result = uomConversionsService.Evaluate(request);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
