/*
 * Acts on one QC sample, identified by the composite of charge id, document number and node id,
 * all read from the query string. It can release the sample, update its status or clear its
 * results. Each action reads the caller's UserCode claim, falls back to "System" when the claim is
 * absent, and passes it to the samples repository along with the key. Release and update return
 * the repository result as PascalCase JSON, and delete returns 204. The whole controller requires
 * update permission on qc-orders.
 */
using System.Security.Claims;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcSamples;

/// <summary>
/// Endpoints por clave compuesta para las acciones delegantes de la UI:
/// release, update-status y limpiar resultados.
/// </summary>
[ApiController]
[Route("api/renriza/QcSamples/by-key")]
[Tags("QC Samples")]
[RequirePermission("qc-orders", AccessLevel.Update)]
public class QcSampleReleaseController : ControllerBase
{
    private readonly IQcSamplesRepository qcSamplesService;

    public QcSampleReleaseController(IQcSamplesRepository qcSamplesService)
    {
        this.qcSamplesService = qcSamplesService;
    }

    /// <summary>Libera la muestra.</summary>
    [HttpPost("release")]
    [ProducesResponseType(typeof(QcSampleDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Release(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId)
    {
        // FindFirst returns null when the identity has no UserCode claim. The ?. and ?? then yield
        // the literal "System" instead of throwing.
        var user = User.FindFirst("UserCode")?.Value ?? "System";
        var result = await qcSamplesService.ReleaseAsync(chargeId, documentNumber, nodeId, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Actualiza el estado y los campos editables de la muestra.
    /// El usuario se toma de la identidad autenticada.
    /// </summary>
    [HttpPut]
    [ProducesResponseType(typeof(QcSampleDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> UpdateStatus(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId,
        [FromBody] QcSampleStatusDto changes)
    {
        var user = User.FindFirst("UserCode")?.Value ?? "System";
        // The body supplies only the changes, and the three key parts and the resolved user are
        // passed separately.
        var result = await qcSamplesService.UpdateStatusAsync(
            chargeId, documentNumber, nodeId, changes, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// "Limpiar resultados" de la muestra.
    /// </summary>
    [HttpDelete]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete(
        [FromQuery] string chargeId,
        [FromQuery] int documentNumber,
        [FromQuery] string nodeId)
    {
        // The user is resolved even though nothing is returned, because the repository call takes
        // it along with the key.
        var user = User.FindFirst("UserCode")?.Value ?? "System";
        await qcSamplesService.DeleteAsync(chargeId, documentNumber, nodeId, user);
        return NoContent();
    }
}
