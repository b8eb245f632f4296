/*
 * Reads and updates single serials by integer AbsEntry and lists the warehouses a serial appears
 * in. Unlike the other controllers, it derives from ControllerBase with ApiController and sets
 * permissions per action. Each result is written through JsonResult with
 * RenrizaJsonOptions.PascalCase, so those serializer settings shape the JSON.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Serial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Serials;

[ApiController]
[Route("api/renriza/Serials")]
[Tags("Serials")]
public class SerialsController : ControllerBase
{
    private readonly ISerialsRepository serialsService;

    public SerialsController(ISerialsRepository serialsService)
    {
        this.serialsService = serialsService;
    }

    /// <summary>
    /// Obtiene una serie por clave
    /// </summary>
    /// <param name="absEntry"></param>
    /// <returns></returns>
    [HttpGet("{absEntry:int}")]
    [RequirePermission("serial-numbers", AccessLevel.Read)]
    [ProducesResponseType(typeof(SerialDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get([FromRoute] int absEntry)
    {
        var result = await serialsService.GetByKeyAsync(absEntry);
        
        if (result is null)
        {
            // A missing serial is reported by throwing EntityNotFoundException with SERIAL_NUMBER
            // and the key instead of returning a not-found result.
            throw new EntityNotFoundException("SERIAL_NUMBER", absEntry);
        }
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Actualiza el destino del soporte de la serie
    /// </summary>
    /// <param name="absEntry"></param>
    /// <param name="dto"></param>
    /// <returns></returns>
    [HttpPut("{absEntry:int}")]
    [RequirePermission("serial-numbers", AccessLevel.Edit)]
    [ProducesResponseType(typeof(SerialDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] int absEntry, [FromBody] SerialDto dto)
    {
        // Unlike the other update actions, no current user is passed; the repository gets only the
        // key and the body.
        var result = await serialsService.UpdateAsync(absEntry, dto);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Obtiene los almacenes donde está presente la serie
    /// </summary>
    /// <param name="absEntry"></param>
    /// <returns></returns>
    [HttpGet("{absEntry:int}/warehouses")]
    [RequirePermission("serial-numbers", AccessLevel.Read)]
    [ProducesResponseType(typeof(List<SerialWarehouseDto>), 200)]
    public async Task<ActionResult> GetWarehouses([FromRoute] int absEntry)
    {
        var result = await serialsService.GetWarehousesAsync(absEntry);
        // The list is returned without a null or empty check, so an unknown key is answered with
        // whatever the repository yields.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
