/*
 * Serves unit conversions under api/renriza/UomConversions; one conversion is identified by a from
 * unit, a to unit and a conversion type. The list action returns the repository's query as is. The
 * keyed action builds its lookup in the controller on that same query rather than calling a keyed
 * repository method. Its filter is therefore composed onto whatever Get() returns.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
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
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.AspNetCore.OData.Routing;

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

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UomConversionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<UomConversionDto>> Get()
    {
        return Ok(uomConversionsService.Get());
    }

    /// <summary>
    /// The three segments are read in from, to, type order, and swapping from and to selects a
    /// different record.
    /// </summary>
    [HttpGet("{keyFromUomCode}/{keyToUomCode}/{keyConversionType}")]
    [ProducesResponseType(typeof(UomConversionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<UomConversionDto> Get([FromRoute] string keyFromUomCode, [FromRoute] string keyToUomCode, [FromRoute] string keyConversionType)
    {
        // AsNoTracking stops Entity Framework Core from tracking the entity, which is only read
        // and serialized here. FirstOrDefault runs synchronously, unlike the awaited lookups
        // elsewhere in these controllers.
        var existing = uomConversionsService.Get()
            .AsNoTracking()
            .FirstOrDefault(x => x.FromUomCode == keyFromUomCode && x.ToUomCode == keyToUomCode && x.ConversionType == keyConversionType);
        if (existing == null)
        {
            return RENRIZANotFound("UoM Conversion",
                ("FromUomCode", keyFromUomCode),
                ("ToUomCode", keyToUomCode),
                ("ConversionType", keyConversionType));
        }

        return Ok(existing);
    }
}
