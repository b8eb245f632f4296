using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BriletroBusiness.Models;
using BriletroBusiness.Models.Common;
using BriletroBusiness.Models.Resource.ResourceCapacity;
using BriletroBusiness.Models.UnitOfMeasure.UomGroup;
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

namespace ValdaVex.Controllers.RENRIZA.UomGroups;

/// <summary>
/// This class carries no permission attribute, so reading unit-of-measure groups is not tied to any
/// screen permission here.
/// </summary>
[Route("api/renriza/UomGroups")]
[Tags("Master Data")]
public class UomGroupsController : BaseODataController
{
    private readonly IUomGroupsRepository uomGroupsService;

    public UomGroupsController(IUomGroupsRepository uomGroupsService)
    {
        this.uomGroupsService = uomGroupsService;    
    }

    [HttpGet]
    public ActionResult<IQueryable<UomGroupDto>> Get()
    {
        // The query is handed back without being run, so OData query options are applied on top of
        // it before it executes.
        return Ok(uomGroupsService.Get());
    }
}
