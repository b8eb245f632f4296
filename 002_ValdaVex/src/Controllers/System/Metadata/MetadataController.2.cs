/*
 * Serves per-field validation constraints for a named entity type. It passes the route value and
 * the request's cancellation token to the metadata service.
 */
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Metadata;

[ApiController]
[Route("api/metadata")]
[Tags("Metadata")]
public class MetadataController : ControllerBase
{
    private readonly IMetadataService metadataService;

    public MetadataController(IMetadataService metadataService)
    {
        this.metadataService = metadataService;
    }

    /// <summary>
    /// Gets the validation constraints for an entity type's DTO.
    /// 404 if the entity type name is unknown.
    /// </summary>
    [HttpGet("{entity}")]
    [ProducesResponseType(typeof(IReadOnlyDictionary<string, BeasBusiness.Models.System.Metadata.FieldConstraintsDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Get([FromRoute] string entity, CancellationToken cancellationToken)
    {
        var metadata = await metadataService.GetConstraintsAsync(entity, cancellationToken);
        // A null result from the service means the entity name is unknown and gives a 404. Any
        // other result, even an empty dictionary, is returned as PascalCase JSON.
        if (metadata == null) return NotFound();
        return new JsonResult(metadata, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }
}
