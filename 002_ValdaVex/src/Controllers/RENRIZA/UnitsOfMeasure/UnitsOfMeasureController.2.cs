using ValdaVex.Others.Authorization;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BriletroBusiness.Models;
using BriletroBusiness.Models.Common;
using BriletroBusiness.Models.Resource.ResourceCapacity;
using BriletroBusiness.Models.Permission;
using BriletroBusiness.Services;
using BriletroBusiness.Services.Repositories;
using BriletroBusiness.Services.Repositories.Config;
using BriletroBusiness.Services.Repositories.Entities;
using BriletroBusiness.Services.Queries.Formatting;
using BriletroBusiness.Services.Queries.Odata;
using BriletroBusiness.Services.Queries.QueryBuilders;
using BriletroBusiness.Services.Repositories.DataImports;
using BriletroBusiness.Services.Repositories.DocumentProcessing;
using BriletroBusiness.Services.Repositories.Documents;
using BriletroBusiness.Services.Repositories.Documents.BusinessPartner;
using BriletroBusiness.Services.Repositories.Documents.BusinessPartner.BusinessPartner;
using BriletroBusiness.Services.Repositories.Documents.ResourceAssignment;
using BriletroBusiness.Services.Repositories.Documents.Sales;
using BriletroBusiness.Services.Repositories.DocumentTemplates;
using BriletroBusiness.Models.UnitOfMeasure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.AspNetCore.OData.Routing;

namespace ValdaVex.Controllers.RENRIZA.UnitsOfMeasure;

[Route("api/renriza/UnitsOfMeasure")]
[Tags("Units of Measure")]
[RequirePermission("units-of-measure", AccessLevel.Read)]
public class UnitsOfMeasureController : BaseODataController
{
    private readonly IUnitsOfMeasureRepository unitsOfMeasureService;

    public UnitsOfMeasureController(IUnitsOfMeasureRepository unitsService)
    {
        this.unitsOfMeasureService = unitsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UnitOfMeasureDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<UnitOfMeasureDto>> Get([FromQuery] string itemCode = null)
    {
        // An item code that is null or empty falls back to every unit; any other value narrows the
        // result to the units returned for that item.
        return Ok(string.IsNullOrEmpty(itemCode) ? unitsOfMeasureService.Get() : unitsOfMeasureService.GetByItem(itemCode));
    }

    [HttpGet("{key}")]
    [ActionName("Get")]
    [ProducesResponseType(typeof(UnitOfMeasureDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<UnitOfMeasureDto>> GetByKey([FromRoute] string key)
    {
        var item = await unitsOfMeasureService.GetByKeyAsync(key);
        if (item == null)
        {
            return RENRIZANotFound("Unit Of Measure", ("UomCode", key));
        }

        return Ok(item);
    }

    /// <summary>
    /// This POST only calculates and does not store anything, so the class-level read permission is
    /// enough to call it.
    /// </summary>
    [HttpPost("QtyConversion")]
    [ProducesResponseType(typeof(QtyConversionResult), StatusCodes.Status200OK)]
    public async Task<ActionResult<QtyConversionResult>> QtyConversion([FromBody] QtyConversionRequest request)
    {
        // Invalid units or a missing conversion are handled inside the repository; this action
        // returns whatever result comes back.
        var result = await unitsOfMeasureService.QtyConversionAsync(request);
        return Ok(result);
    }
}
