/*
 * Manages transit times between pairs of resources under api/renriza/TransitTimes, each record
 * addressed by a source and a destination resource id in two route segments. The class-level
 * attribute marks every action with the "resources" permission at Read level, and create, update
 * and delete add a Write-level attribute. Each action delegates to the injected repository. Write
 * actions also pass the caller's user code, read from the "UserCode" claim. A separate Default
 * endpoint returns defaults serialized with a dedicated JSON option set.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Localization;
using Localization.Resources;
using ValdaVex.Others.Shared;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.Resource.TransitTime;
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
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Routing;

namespace ValdaVex.Controllers.RENRIZA.TransitTimes;

[Route("api/renriza/TransitTimes")]
[Tags("Transit Times")]
[RequirePermission("resources", AccessLevel.Read)]
public class TransitTimesController : BaseODataController
{
    /// <summary>
    /// Despite its name, the field holds the repository interface, and every action in this class
    /// goes through it.
    /// </summary>
    private readonly ITransitTimesRepository transitTimesService;

    public TransitTimesController(ITransitTimesRepository transitTimesService)
    {
        this.transitTimesService = transitTimesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<TransitTimeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<TransitTimeDto>> Get()
    {
        return Ok(transitTimesService.Get());
    }

    /// <summary>
    /// The literal one-segment "Default" route cannot be confused with the two-segment key route,
    /// so GetByKey never receives "Default" as a key.
    /// </summary>
    [HttpGet("Default")]
    [ProducesResponseType(typeof(TransitTimeDefaultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<TransitTimeDefaultDto>> GetDefault()
    {
        var result = await transitTimesService.GetTransitTimeDefaultsAsync();
        // Returned as a JsonResult with RenrizaJsonOptions.PascalCase instead of through Ok. This
        // response therefore uses those serializer options rather than the app-wide output
        // formatter settings.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{keySourceResourceId}/{keyDestinationResourceId}")]
    [ProducesResponseType(typeof(TransitTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<TransitTimeDto>> GetByKey([FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId)
    {
        // The keys are passed positionally, so swapping source and destination asks the repository
        // for a different record.
        var item = await transitTimesService.GetByKeyAsync(keySourceResourceId, keyDestinationResourceId);
        if (item == null)
        {
            return RENRIZANotFound("Transit Time",
                ("SourceResourceId", keySourceResourceId),
                ("DestinationResourceId", keyDestinationResourceId));
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("resources", AccessLevel.Write)]
    [ProducesResponseType(typeof(TransitTimeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<TransitTimeDto>> Post([FromBody] TransitTimeDto dto)
    {
        // When the "UserCode" claim is missing, the literal "System" is passed to the repository
        // as the user instead of failing the request.
        var user = User.FindFirst("UserCode")?.Value ?? "System";
        var created = await transitTimesService.CreateAsync(dto, user);
        // The anonymous object's property names must equal GetByKey's parameter names, or the
        // Location URL cannot be built. The key values are taken from the created record returned
        // by the repository, not from the request body.
        return CreatedAtAction(nameof(GetByKey), new { keySourceResourceId = created.SourceResourceId, keyDestinationResourceId = created.DestinationResourceId }, created);
    }

    [HttpPut("{keySourceResourceId}/{keyDestinationResourceId}")]
    [RequirePermission("resources", AccessLevel.Write)]
    [ProducesResponseType(typeof(TransitTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<TransitTimeDto>> Put([FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId, [FromBody] TransitTimeDto dto)
    {
        var user = User.FindFirst("UserCode")?.Value ?? "System";
        // The route keys identify the record to update. The body's own key fields go along
        // untouched, and this method does not compare them with the route values.
        var updated = await transitTimesService.UpdateAsync(keySourceResourceId, keyDestinationResourceId, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{keySourceResourceId}/{keyDestinationResourceId}")]
    [RequirePermission("resources", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string keySourceResourceId, [FromRoute] string keyDestinationResourceId)
    {
        // Returns 204 whenever DeleteAsync completes without throwing; the method inspects no
        // result of its own.
        await transitTimesService.DeleteAsync(keySourceResourceId, keyDestinationResourceId);
        return NoContent();
    }
}
