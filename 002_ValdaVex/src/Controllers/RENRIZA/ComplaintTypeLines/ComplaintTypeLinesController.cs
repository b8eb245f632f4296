using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Controllers.RENRIZA;
using BeasBusiness.Models.Complaint.ComplaintTypeLine;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;

namespace ValdaVex.Controllers.RENRIZA.ComplaintTypeLines;

/// <summary>
/// Líneas de tipo de reclamación RENRIZA. Clave compuesta ComplaintId + PositionId, tratada como query params.
/// </summary>
[Route("api/renriza/ComplaintTypeLines")]
[Tags("Complaint Type Lines")]
[RequirePermission("complaints", AccessLevel.Read)]
public class ComplaintTypeLinesController : BaseODataController
{
    /// <summary>
    /// Lines have no single id, so every keyed call takes both ComplaintId and PositionId.
    /// </summary>
    private readonly IComplaintTypeLinesRepository complaintTypeLinesService;

    public ComplaintTypeLinesController(IComplaintTypeLinesRepository complaintTypeLinesService)
    {
        this.complaintTypeLinesService = complaintTypeLinesService;
    }

    /// <summary>Obtiene todas las líneas de tipo de reclamación.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ComplaintTypeLineDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ComplaintTypeLineDto>> Get()
        => Ok(complaintTypeLinesService.Get());

    /// <summary>Obtiene una línea de tipo de reclamación por su clave compuesta (ComplaintId + PositionId).</summary>
    [HttpGet("by-key")]
    [ProducesResponseType(typeof(ComplaintTypeLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintTypeLineDto>> GetByKey([FromQuery] int complaintId, [FromQuery] int positionId)
    {
        // Both numbers come from the query string. If one is missing, int binding gives it 0
        // rather than rejecting the request, so a lookup with 0 can take place.
        var result = await complaintTypeLinesService.GetByKeyAsync(complaintId, positionId);
        if (result == null)
        {
            // Both key parts go into the not-found result so the caller can tell which pair
            // failed.
            return RENRIZANotFound("COMPLAINT_TYPE_LINE", complaintId, positionId);
        }
        return Ok(result);
    }

    /// <summary>
    /// Crea una nueva línea de tipo de reclamación dentro de una reclamación existente.
    /// </summary>
    [HttpPost]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintTypeLineDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintTypeLineDto>> Post([FromBody] ComplaintTypeLineDto dto)
    {
        var user = GetCurrentUser();
        // The repository fills ComplaintId and PositionId in the result. The body's values may not
        // be the stored key, for example when the position is assigned on create.
        var result = await complaintTypeLinesService.CreateAsync(dto, user);
        // The route values use the names of GetByKey's query parameters. They become
        // ?complaintId=&positionId= on by-key, and renaming either parameter breaks the Location
        // link.
        return CreatedAtAction(nameof(GetByKey), new { complaintId = result.ComplaintId, positionId = result.PositionId }, result);
    }

    /// <summary>
    /// Actualiza una línea de tipo de reclamación por su clave compuesta (ComplaintId + PositionId).
    /// </summary>
    [HttpPut("by-key")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintTypeLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintTypeLineDto>> Put([FromQuery] int complaintId, [FromQuery] int positionId, [FromBody] ComplaintTypeLineDto dto)
    {
        var user = GetCurrentUser();
        // The key comes from the query, not the body; which one wins if they differ is up to the
        // repository.
        var result = await complaintTypeLinesService.UpdateAsync(complaintId, positionId, dto, user);
        return Ok(result);
    }

    /// <summary>Elimina una línea de tipo de reclamación por su clave compuesta.</summary>
    [HttpDelete("by-key")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromQuery] int complaintId, [FromQuery] int positionId)
    {
        // Reading and writing lines both use the "complaints" area; there is no separate line
        // permission.
        await complaintTypeLinesService.DeleteAsync(complaintId, positionId);
        return NoContent();
    }
}
