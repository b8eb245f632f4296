using ValdaVex.Others.Authorization;
using ValdaVex.RequestThrottling;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions;

/// <summary>
/// Controlador encargado de exponer los endpoints de WorkOrderPositionParameter
/// </summary>
[Route("api/renriza/WorkOrderPositionParameters")]
[Tags("Work Order Position Parameters")]
[RequirePermission("work-order-positions", AccessLevel.ReadBasic)]
public class WorkOrderPositionParametersController : BaseODataController
{
    /// <summary>
    /// Reads and writes both go through this repository. The controller holds no data access of its
    /// own.
    /// </summary>
    private readonly IWorkOrderPositionParametersRepository workOrderPositionParametersService;

    /// <summary>
    /// Inicializa una nueva instancia de la clase <see cref="WorkOrderPositionParametersController"/>.
    /// </summary>
    /// <param name="workOrderPositionParametersService">Servicio de WorkOrderPositionParameter</param>
    public WorkOrderPositionParametersController(IWorkOrderPositionParametersRepository workOrderPositionParametersService)
    {
        this.workOrderPositionParametersService = workOrderPositionParametersService;
    }

    /// <summary>
    /// Obtiene todos los WorkOrderPositionParameters
    /// </summary>
    /// <returns>Retorna una lista de WorkOrderPositionParameters.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WorkOrderPositionParameterDto>), 200)]
    public ActionResult<IQueryable<WorkOrderPositionParameterDto>> Get()
    {
        // The repository query is returned unmaterialized, so OData filtering, paging and ordering
        // from the request can be composed onto it before it runs against the database.
        return Ok(workOrderPositionParametersService.Get());
    }

    /// <summary>
    /// Obtiene un WorkOrderPositionParameter específico por su clave primaria
    /// </summary>
    /// <param name="keyDocEntry">Primera parte de la clave primaria.</param>
    /// <param name="keyLineNumber">Segunda parte de la clave primaria.</param>
    /// <param name="keyParameter">Tercera parte de la clave primaria.</param>
    /// <returns>Retorna el WorkOrderPositionParameter solicitado</returns>
    [HttpGet("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
    [ProducesResponseType(typeof(WorkOrderPositionParameterDto), 200)]
    [ProducesResponseType(404)]
    public ActionResult<WorkOrderPositionParameterDto> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter)
    {
        // AsNoTracking keeps the fetched entity out of the change tracker, so a read never leaves
        // state behind that a later save in the same scope could persist. All three parts of the
        // key must match, and Parameter is compared as given, with no trimming or case folding
        // here.
        var workOrderPositionParameter = workOrderPositionParametersService.Get().AsNoTracking().FirstOrDefault(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber && x.Parameter == keyParameter);
        if (workOrderPositionParameter == null)
        {
            // Each key part is passed with its name, so the not-found response reports exactly
            // which document, line and parameter combination was missing.
            return RENRIZANotFound("Work Order Position Parameter", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber), ("Parameter", keyParameter));
        }
        return Ok(workOrderPositionParameter);
    }

    /// <summary>
    /// Crea un nuevo WorkOrderPositionParameter.
    /// </summary>
    /// <param name="dto">El WorkOrderPositionParameter a crear.</param>
    /// <returns>Retorna el WorkOrderPositionParameter creado.</returns>
    [HttpPost]
    [RequirePermission("work-order-positions", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderPositionParameterDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<WorkOrderPositionParameterDto>> Post([FromBody] WorkOrderPositionParameterDto dto)
    {
        // The caller's identity goes to the repository together with the data, so it is available
        // for the write.
        var currentUser = GetCurrentUser();
        var workOrderPositionParameter = await workOrderPositionParametersService.CreateAsync(dto, currentUser);
        // The Location route values come from the created entity, not the request body, so the
        // header points at the key actually stored. They must keep the names of the key-based Get
        // route parameters, or no URL can be generated.
        return CreatedAtAction(nameof(Get), new { keyDocEntry = workOrderPositionParameter.DocEntry, keyLineNumber = workOrderPositionParameter.LineNumber, keyParameter = workOrderPositionParameter.Parameter }, workOrderPositionParameter);
    }

    /// <summary>
    /// Actualiza un WorkOrderPositionParameter existente
    /// </summary>
    /// <param name="keyDocEntry">Primera parte de la clave primaria.</param>
    /// <param name="keyLineNumber">Segunda parte de la clave primaria.</param>
    /// <param name="keyParameter">Tercera parte de la clave primaria.</param>
    /// <param name="dto">El WorkOrderPositionParameter con los datos actualizados</param>
    /// <returns>El WorkOrderPositionParameter actualizado</returns>
    [HttpPut("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
    [RequirePermission("work-order-positions", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(WorkOrderPositionParameterDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<WorkOrderPositionParameterDto>> Put([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter, [FromBody] WorkOrderPositionParameterDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key identifies the row, and the body supplies the new values. Handling of a
        // missing row or of key fields in the body that differ from the route is left to the
        // repository, since this method never returns 404 itself.
        var workOrderPositionParameter = await workOrderPositionParametersService.UpdateAsync(keyDocEntry, keyLineNumber, keyParameter, dto, currentUser);
        return Ok(workOrderPositionParameter);
    }

    /// <summary>
    /// Elimina un WorkOrderPositionParameter' por su clave primaria.
    /// </summary>
    /// <param name="keyDocEntry">Primera parte de la clave primaria.</param>
    /// <param name="keyLineNumber">Segunda parte de la clave primaria.</param>
    /// <param name="keyParameter">Tercera parte de la clave primaria.</param>
    /// <returns>Retorna una respuesta sin contenido.</returns>
    [HttpDelete("{keyDocEntry}/{keyLineNumber}/{keyParameter}")]
    [RequirePermission("work-order-positions", AccessLevel.ReadWrite)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber, [FromRoute] string keyParameter)
    {
        // This returns 204 whenever the repository call completes. A missing row can only produce
        // 404 if the repository signals it by throwing.
        await workOrderPositionParametersService.DeleteAsync(keyDocEntry, keyLineNumber, keyParameter);
        return NoContent();
    }
}
