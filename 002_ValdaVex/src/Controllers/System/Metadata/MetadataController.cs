using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.System.Metadata;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Metadata;

/// <summary>
/// Returns typed constraints for an entity, derived from its Format declarations.
/// Drives client-side validation (input masks, decimal limits, required fields).
///
/// Response shape (per field):
/// {
///   "FieldName": {
///     "Type":      "int" | "decimal" | "datetime" | "bool" | "string",
///     "Size":      100,        // string max length, or null when not bounded
///     "Precision": 4,          // decimal precision, or null
///     "Scale":     3,          // decimal scale, or null
///     "Format":    "+###",     // raw mask string for int/decimal
///     "IsRequired": false
///   }
/// }
///
/// Field keys are PascalCase to match EF Core property names and the values that
/// clients bind into forms. Unmapped fields are omitted from the response.
/// </summary>
[ApiController]
[Route("api/metadata")]
[Tags("Metadata")]
public class MetadataController(IMetadataService metadataService) : ControllerBase
{
    /// <summary>
    /// The entity name comes straight from the route and is passed to the metadata service
    /// unchanged.
    /// </summary>
    [HttpGet("{entity}")]
    [ProducesResponseType(typeof(IReadOnlyDictionary<string, FieldConstraintsDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Get([FromRoute] string entity, CancellationToken cancellationToken)
    {
        var constraints = await metadataService.GetConstraintsAsync(entity, cancellationToken);
        // A null result from the service means the entity name is not known, so it returns 404. An
        // empty dictionary still returns 200.
        if (constraints == null)
            return NotFound();

        // PascalCase options keep the field keys matching the EF Core property names that clients
        // bind to. Default camelCase output would break those lookups.
        return new JsonResult(constraints, RenrizaJsonOptions.PascalCase);
    }
}
