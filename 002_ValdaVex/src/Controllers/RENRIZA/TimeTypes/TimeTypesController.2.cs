/*
 * Exposes time types over HTTP under api/renriza/TimeTypes, with a single list endpoint. The
 * controller only wraps whatever the injected repository returns in a 200 response and adds no
 * filtering or checks of its own.
 */
using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.TimeType;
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
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.AspNetCore.OData.Routing;

namespace ValdaVex.Controllers.RENRIZA.TimeTypes;

[Route("api/renriza/TimeTypes")]
[Tags("Time Types")]
public class TimeTypesController : BaseODataController
{
    /// <summary>
    /// Set once by the constructor and read by the list action; it is the controller's only source
    /// of data.
    /// </summary>
    private readonly ITimeTypesRepository timeTypesRepository;

    public TimeTypesController(ITimeTypesRepository timeTypesRepository)
    {
        this.timeTypesRepository = timeTypesRepository;
    }

    [HttpGet]
    public ActionResult<IQueryable<TimeTypeDto>> Get()
    {
        // The repository's query goes to Ok without being materialized here, so it runs when the
        // response body is serialized. A failure inside the query therefore surfaces during
        // serialization, not inside this method.
        return Ok(timeTypesRepository.Get());    
    }
}
