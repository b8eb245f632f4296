/*
 * Serves units of measure under api/renriza/UnitsOfMeasure, marked with the "units-of-measure"
 * Read permission at class level. The list endpoint returns either every unit or, when an item
 * code is given in the query string, the repository's per-item query. A keyed endpoint fetches one
 * unit by code. A POST endpoint hands a quantity conversion request to the repository and returns
 * its result unchanged.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Config;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Queries.Formatting;
using BeasBusiness.Services.Queries.Odata;
using BeasBusiness.Services.Queries.QueryBuilders;
using BeasBusiness.Services.Repositories.DataImports;
using BeasBusiness.Services.Repositories.DocumentProcessing;
using BeasBusiness.Services.Repositories.Documents;
using BeasBusiness.Services.Repositories.Documents.BusinessPartner;
using BeasBusiness.Services.Repositories.Documents.BusinessPartner.BusinessPartner;
using BeasBusiness.Services.Repositories.Documents.ResourceAssignment;
using BeasBusiness.Services.Repositories.Documents.Sales;
using BeasBusiness.Services.Repositories.DocumentTemplates;
using BeasBusiness.Models.UnitOfMeasure;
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
            // The ("UomCode", key) pair names the key field reported in the not-found result.
            return RENRIZANotFound("Unit Of Measure", ("UomCode", key));
        }

        return Ok(item);
    }

    [HttpPost("QtyConversion")]
    [ProducesResponseType(typeof(QtyConversionResult), StatusCodes.Status200OK)]
    public async Task<ActionResult<QtyConversionResult>> QtyConversion([FromBody] QtyConversionRequest request)
    {
        var result = await unitsOfMeasureService.QtyConversionAsync(request);
        return Ok(result);
    }
}
