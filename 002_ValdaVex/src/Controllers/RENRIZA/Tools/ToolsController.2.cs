/*
 * Serves tools under api/renriza/Tools. The list endpoint returns the repository's query as is.
 * The keyed endpoint awaits a single lookup by code and answers with the shared not-found result
 * when nothing comes back. Both actions read from the same injected repository and neither changes
 * data.
 */
using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.Tool;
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

namespace ValdaVex.Controllers.RENRIZA.Tools;

[Route("api/renriza/Tools")]
[Tags("Tools")]
public class ToolsController : BaseODataController
{
    private readonly IToolsRepository toolsRepository;

    public ToolsController(IToolsRepository toolsRepository)
    {
        this.toolsRepository = toolsRepository;
    }

    [HttpGet]
    public ActionResult<IQueryable<ToolDto>> Get()
    {
        // The query is handed to Ok unmaterialized, so it executes while the response is
        // serialized.
        return Ok(toolsRepository.Get());
    }

    [HttpGet("{key}")]
    public async Task<ActionResult<ToolDto>> Get([FromRoute] string key)
    {
        // The route segment is passed to the repository exactly as received; no trimming, case
        // handling or validation happens in this controller.
        var tool = await toolsRepository.GetByKeyAsync(key);
        // A null result is the only not-found signal this action checks for. The label "Tool" and
        // the ("Code", key) pair are what the not-found helper receives to describe the missing
        // record.
        if (tool == null)
        {
            return RENRIZANotFound("Tool", ("Code", key));
        }

        return Ok(tool);
    }
}
