using ValdaVex.Others.OData;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BriletroBusiness.Models;
using BriletroBusiness.Models.Common;
using BriletroBusiness.Models.Resource.ResourceCapacity;
using BriletroBusiness.Models.Tool;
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

namespace ValdaVex.Controllers.RENRIZA.Tools;

/// <summary>
/// This class has no permission attribute, so tools can be read without any screen-level check
/// here.
/// </summary>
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
        // The query is returned unexecuted so that OData options are applied on top of it.
        return Ok(toolsRepository.Get());
    }

    [HttpGet("{key}")]
    public async Task<ActionResult<ToolDto>> Get([FromRoute] string key)
    {
        var tool = await toolsRepository.GetByKeyAsync(key);
        if (tool == null)
        {
            // The 404 reports the missing key under the name "Code".
            return RENRIZANotFound("Tool", ("Code", key));
        }

        return Ok(tool);
    }
}
