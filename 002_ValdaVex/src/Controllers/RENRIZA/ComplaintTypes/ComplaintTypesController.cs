/*
 * Serves create, read, update and delete endpoints under api/renriza/ComplaintTypes for complaint
 * types keyed by a string code taken from the route path. Actions delegate to
 * IComplaintTypesRepository and pass the current user on create and update. The class requires
 * read access to complaint-types, and each mutating action adds write access. The single-item Get
 * and the Put carry an OptimisticConcurrency filter bound to BEAS_RECLAMATION_MD_TYP, while Post
 * and Delete do not.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Controllers.RENRIZA;
using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;

namespace ValdaVex.Controllers.RENRIZA.ComplaintTypes;

/// <summary>
/// Tipos de reclamación.
/// </summary>
[Route("api/renriza/ComplaintTypes")]
[Tags("Complaint Types")]
[RequirePermission("complaint-types", AccessLevel.Read)]
public class ComplaintTypesController : BaseODataController
{
    /// <summary>
    /// Repository injected through the constructor; it is the only dependency, and every action
    /// delegates to it.
    /// </summary>
    private readonly IComplaintTypesRepository complaintTypesService;

    public ComplaintTypesController(IComplaintTypesRepository complaintTypesService)
    {
        this.complaintTypesService = complaintTypesService;
    }

    /// <summary>Obtiene todos los tipos de reclamación.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ComplaintTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ComplaintTypeDto>> Get()
        => Ok(complaintTypesService.Get());

    /// <summary>Obtiene un tipo de reclamación por su código.</summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_RECLAMATION_MD_TYP")]
    [ProducesResponseType(typeof(ComplaintTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintTypeDto>> Get([FromRoute] string key)
    {
        // The key arrives as the raw route string; no trimming or case change is applied before
        // the lookup.
        var result = await complaintTypesService.GetByKeyAsync(key);
        if (result == null)
        {
            // Only a null result leads to the not-found response, which carries the COMPLAINT_TYPE
            // tag and the key as received.
            return RENRIZANotFound("COMPLAINT_TYPE", key);
        }
        return Ok(result);
    }

    /// <summary>
    /// Crea un nuevo tipo de reclamación y lo devuelve en la respuesta.
    /// </summary>
    [HttpPost]
    [RequirePermission("complaint-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ComplaintTypeDto>> Post([FromBody] ComplaintTypeDto dto)
    {
        var user = GetCurrentUser();
        var result = await complaintTypesService.CreateAsync(dto, user);
        // Both Get overloads share the name, so the supplied key route value is what lets link
        // generation pick the {key} route. A type is therefore located at
        // api/renriza/ComplaintTypes followed by its Code, taken from the created result rather
        // than the posted DTO.
        return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    /// <summary>Actualiza un tipo de reclamación.</summary>
    [HttpPut("{key}")]
    [RequirePermission("complaint-types", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_RECLAMATION_MD_TYP")]
    [ProducesResponseType(typeof(ComplaintTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintTypeDto>> Put([FromRoute] string key, [FromBody] ComplaintTypeDto dto)
    {
        var user = GetCurrentUser();
        // The route key and the DTO are passed on side by side; this action does not compare the
        // key with the DTO's Code.
        var result = await complaintTypesService.UpdateAsync(key, dto, user);
        return Ok(result);
    }

    /// <summary>
    /// Elimina un tipo de reclamación.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("complaint-types", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Returns 204 once DeleteAsync completes; the action itself builds no 404 or 409 response.
        await complaintTypesService.DeleteAsync(key);
        return NoContent();
    }
}
