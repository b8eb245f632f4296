using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BriletroBusiness.Models;
using BriletroBusiness.Models.Common;
using BriletroBusiness.Models.Resource.ResourceCapacity;
using BriletroBusiness.Models.TimeType;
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
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.AspNetCore.OData.Routing;

namespace ValdaVex.Controllers.RENRIZA.TimeTypes;

/// <summary>
/// This class has no permission attribute and exposes only the collection; there is no route for
/// reading a single time type by key.
/// </summary>
[Route("api/renriza/TimeTypes")]
[Tags("Time Types")]
public class TimeTypesController : BaseODataController
{
    private readonly ITimeTypesRepository timeTypesRepository;

    public TimeTypesController(ITimeTypesRepository timeTypesRepository)
    {
        this.timeTypesRepository = timeTypesRepository;
    }

    [HttpGet]
    public ActionResult<IQueryable<TimeTypeDto>> Get()
    {
        // The query is returned unexecuted so that OData options can filter and page it before it
        // is run.
        return Ok(timeTypesRepository.Get());    
    }
}
