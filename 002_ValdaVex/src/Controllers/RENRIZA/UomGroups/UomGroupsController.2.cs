/*
 * Lists unit-of-measure groups under api/renriza/UomGroups by returning the injected repository's
 * query in a 200 response. It has no keyed lookup and no write action.
 */
using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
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

namespace ValdaVex.Controllers.RENRIZA.UomGroups;

[Route("api/renriza/UomGroups")]
[Tags("Master Data")]
public class UomGroupsController : BaseODataController
{
    /// <summary>
    /// The field is named as a service but typed as the repository interface, which is the
    /// controller's only dependency.
    /// </summary>
    private readonly IUomGroupsRepository uomGroupsService;

    public UomGroupsController(IUomGroupsRepository uomGroupsService)
    {
        this.uomGroupsService = uomGroupsService;    
    }

    [HttpGet]
    public ActionResult<IQueryable<UomGroupDto>> Get()
    {
        // The query is passed to Ok unmaterialized, so it executes during response serialization.
        return Ok(uomGroupsService.Get());
    }
}
