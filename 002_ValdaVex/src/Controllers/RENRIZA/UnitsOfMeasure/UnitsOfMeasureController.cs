/*
 * Serves unit-of-measure master data over HTTP and hands each request straight to the injected
 * units repository, which does all lookup, validation and saving. Reads need the read level of the
 * units-of-measure permission, and create and update also carry the create level. The keyed read
 * shares the action name Get, so a POST's created response can link to it. Both writes fetch the
 * current user and pass it to the repository.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.UnitsOfMeasure;

/// <summary>
/// Units of Measure master data.
/// </summary>
[Route("api/renriza/UnitsOfMeasure")]
[Tags("Units of Measure")]
[RequirePermission("units-of-measure", AccessLevel.Read)]
public class UnitsOfMeasureController : BaseODataController
{
    private readonly IUnitsOfMeasureRepository unitsOfMeasureService;

    public UnitsOfMeasureController(IUnitsOfMeasureRepository unitsService)
    {
        unitsOfMeasureService = unitsService;
    }

    /// GET api/renriza/UnitsOfMeasure — list UoM masters. If
    /// <paramref name="itemCode"/> is supplied only the units of that
    /// item are returned.
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UnitOfMeasureDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<UnitOfMeasureDto>> Get([FromQuery] string itemCode = null)
    {
        // An empty string counts the same as no item code, so api/renriza/UnitsOfMeasure?itemCode=
        // returns every unit; the chosen query is handed to Ok without being materialized here.
        return Ok(string.IsNullOrEmpty(itemCode)
            ? unitsOfMeasureService.Get()
            : unitsOfMeasureService.GetByItem(itemCode));
    }

    /// GET api/renriza/UnitsOfMeasure/{key}
    [HttpGet("{key}")]
    [ActionName(nameof(Get))]
    [ProducesResponseType(typeof(UnitOfMeasureDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<UnitOfMeasureDto>> GetByKey([FromRoute] string key)
    {
        // ActionName(Get) above gives this action the same name as the list action, which is what
        // lets CreatedAtAction in Post resolve to this {key} route.
        var item = await unitsOfMeasureService.GetByKeyAsync(key);
        if (item == null)
            return RENRIZANotFound("UNIT_OF_MEASURE", key);
        return Ok(item);
    }

    /// POST api/renriza/UnitsOfMeasure
    [HttpPost]
    [RequirePermission("units-of-measure", AccessLevel.Create)]
    [ProducesResponseType(typeof(UnitOfMeasureDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<UnitOfMeasureDto>> Post([FromBody] UnitOfMeasureDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await unitsOfMeasureService.CreateAsync(dto, currentUser);
        // The location link is built from the UomCode of the saved object returned by the
        // repository, not from the posted dto.
        return CreatedAtAction(nameof(Get), new { key = created.UomCode }, created);
    }

    /// PUT api/renriza/UnitsOfMeasure/{key}
    [HttpPut("{key}")]
    [RequirePermission("units-of-measure", AccessLevel.Create)]
    [ProducesResponseType(typeof(UnitOfMeasureDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<UnitOfMeasureDto>> Put([FromRoute] string key, [FromBody] UnitOfMeasureDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key and the body go to the repository together; the controller makes no
        // existence check of its own.
        var updated = await unitsOfMeasureService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Qty conversion between two UoMs (RENRIZA "QtyConversion" Func).
    /// </summary>
    [HttpPost("QtyConversion")]
    [ProducesResponseType(typeof(QtyConversionResult), StatusCodes.Status200OK)]
    public async Task<ActionResult<QtyConversionResult>> QtyConversion([FromBody] QtyConversionRequest request)
    {
        // This action carries no permission attribute of its own, only the class-level read one,
        // and the request is passed on whole.
        var result = await unitsOfMeasureService.QtyConversionAsync(request);
        return Ok(result);
    }
}
