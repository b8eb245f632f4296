/*
 * Exposes create, read, update and delete endpoints under api/renriza/ComplaintPersonnelLines for
 * lines identified by two integers, complaintId and positionId. On the by-key routes, both values
 * come from the query string rather than from path segments. Each action delegates to the injected
 * IComplaintPersonnelLinesRepository: reads return its data directly, and writes first get the
 * current user from the base controller and pass it along with the DTO. The class-level attribute
 * requires read access to complaints, and Post, Put and Delete each add a write-level requirement.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Controllers.RENRIZA;
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;

namespace ValdaVex.Controllers.RENRIZA.ComplaintPersonnelLines;

/// <summary>
/// Líneas de puesto de una reclamación RENRIZA. Clave compuesta ComplaintId + PositionId, tratada como query params.
/// </summary>
[Route("api/renriza/ComplaintPersonnelLines")]
[Tags("Complaint Personnel Lines")]
[RequirePermission("complaints", AccessLevel.Read)]
public class ComplaintPersonnelLinesController : BaseODataController
{
    /// <summary>
    /// Single repository supplied through the constructor; every action in this controller goes
    /// through it, and the controller holds no other state.
    /// </summary>
    private readonly IComplaintPersonnelLinesRepository complaintPersonnelLinesService;

    public ComplaintPersonnelLinesController(IComplaintPersonnelLinesRepository complaintPersonnelLinesService)
    {
        this.complaintPersonnelLinesService = complaintPersonnelLinesService;
    }

    /// <summary>Obtiene todas las líneas de puesto de una reclamación.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ComplaintPersonnelLineDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ComplaintPersonnelLineDto>> Get()
        => Ok(complaintPersonnelLinesService.Get());

    /// <summary>Obtiene una línea de puesto por su clave compuesta (ComplaintId + PositionId).</summary>
    [HttpGet("by-key")]
    [ProducesResponseType(typeof(ComplaintPersonnelLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintPersonnelLineDto>> GetByKey([FromQuery] int complaintId, [FromQuery] int positionId)
    {
        // A null result is the only not-found signal checked here; the error response carries the
        // entity tag and both key parts, for example complaintId=12 and positionId=3.
        var result = await complaintPersonnelLinesService.GetByKeyAsync(complaintId, positionId);
        if (result == null)
        {
            return RENRIZANotFound("COMPLAINT_PERSONNEL_LINE", complaintId, positionId);
        }
        return Ok(result);
    }

    /// <summary>Crea una nueva línea de puesto dentro de una reclamación existente (clave compuesta ComplaintId + PositionId).</summary>
    [HttpPost]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintPersonnelLineDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintPersonnelLineDto>> Post([FromBody] ComplaintPersonnelLineDto dto)
    {
        var user = GetCurrentUser();
        var result = await complaintPersonnelLinesService.CreateAsync(dto, user);
        // The Location link is built from the key in the created result, not from the posted DTO,
        // so clients see whatever key CreateAsync returned. Route values absent from the template
        // become query parameters, for example by-key?complaintId=12&positionId=3.
        return CreatedAtAction(nameof(GetByKey), new { complaintId = result.ComplaintId, positionId = result.PositionId }, result);
    }

    /// <summary>Actualiza una línea de puesto.</summary>
    [HttpPut("by-key")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(typeof(ComplaintPersonnelLineDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ComplaintPersonnelLineDto>> Put([FromQuery] int complaintId, [FromQuery] int positionId, [FromBody] ComplaintPersonnelLineDto dto)
    {
        var user = GetCurrentUser();
        // This action makes no not-found check of its own; it returns the repository's result as
        // 200 unchanged.
        var result = await complaintPersonnelLinesService.UpdateAsync(complaintId, positionId, dto, user);
        return Ok(result);
    }

    /// <summary>Elimina una línea de puesto por su clave compuesta.</summary>
    [HttpDelete("by-key")]
    [RequirePermission("complaints", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromQuery] int complaintId, [FromQuery] int positionId)
    {
        // Returns 204 with no body once DeleteAsync completes; the action itself checks nothing
        // about existence.
        await complaintPersonnelLinesService.DeleteAsync(complaintId, positionId);
        return NoContent();
    }
}
