/*
 * Serves create, read, update and delete endpoints under api/renriza/Complaints for complaints
 * keyed by an integer route id. Each call is delegated to IComplaintsRepository, with the current
 * user passed on create and update. Unlike the other controllers here, single-item reads, creates
 * and updates write their bodies through JsonResult with RenrizaJsonOptions.PascalCase, so those
 * payloads use that serializer setting instead of the default output formatting. Get by key and
 * Put carry OptimisticConcurrency for BEAS_RECLAMATION; read access to complaints is required
 * throughout, and write access is required for changes.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Controllers.RENRIZA;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Filters;

namespace ValdaVex.Controllers.RENRIZA.Complaints;

/// <summary>
/// Reclamaciones RENRIZA (BEAS_RECLAMATION).
/// </summary>
[Route("api/renriza/Complaints")]
[Tags("Complaints")]
[RequirePermission("complaints", AccessLevel.Read)]
public class ComplaintsController : BaseODataController
{
    /// <summary>
    /// Repository injected through the constructor; every action delegates to it, and no other
    /// state is kept.
    /// </summary>
    private readonly IComplaintsRepository complaintsService;

    public ComplaintsController(IComplaintsRepository complaintsService)
    {
        this.complaintsService = complaintsService;
    }

    /// <summary>Obtiene todas las reclamaciones.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ComplaintDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ComplaintDto>> Get()
        => Ok(complaintsService.Get());

    /// <summary>Obtiene una reclamación por su identificador.</summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_RECLAMATION")]
    [ProducesResponseType(typeof(ComplaintDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintDto>> Get([FromRoute] int key)
    {
        // The OptimisticConcurrency filter for "BEAS_RECLAMATION" runs around this read, so
        // this action need not handle the version itself.
        var result = await complaintsService.GetByKeyAsync(key);
        if (result == null)
        {
            // A null result from the repository maps to the not-found response tagged COMPLAINT
            // with the integer key.
            return RENRIZANotFound("COMPLAINT", key);
        }
        // JsonResult is itself an ActionResult, so it satisfies the ActionResult<ComplaintDto>
        // return type while always writing JSON, regardless of the request's Accept header.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Crea una nueva reclamación.</summary>
    [HttpPost]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ComplaintDto>> Post([FromBody] ComplaintDto dto)
    {
        var user = GetCurrentUser();
        var result = await complaintsService.CreateAsync(dto, user);
        // StatusCode is set to 201 by hand because JsonResult otherwise answers 200. Unlike
        // CreatedAtAction, this adds no Location header, so clients must read the new key from the
        // body.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    /// <summary>Actualiza una reclamación.</summary>
    [HttpPut("{key}")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_RECLAMATION")]
    [ProducesResponseType(typeof(ComplaintDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintDto>> Put([FromRoute] int key, [FromBody] ComplaintDto dto)
    {
        var user = GetCurrentUser();
        // The route key and the DTO go to UpdateAsync together; this action has no not-found
        // branch and writes the result as 200.
        var result = await complaintsService.UpdateAsync(key, dto, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Elimina una reclamación.</summary>
    [HttpDelete("{key}")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // Returns 204 with an empty body after DeleteAsync completes; the action builds no 404 of
        // its own.
        await complaintsService.DeleteAsync(key);
        return NoContent();
    }
}
